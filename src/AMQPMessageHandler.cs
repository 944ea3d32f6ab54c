/*
 * Attribute that attaches a settable integer MessageID to whatever it decorates.
 */
using System;

using UnityEngine;

using RabbitMQ.Client;

public class AMQPMessageHandler : Attribute
{
    public int MessageID { get; set; }
}
