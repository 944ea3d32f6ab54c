/*
 * A MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class LobbyController : MonoBehaviour
    {

    }
}
