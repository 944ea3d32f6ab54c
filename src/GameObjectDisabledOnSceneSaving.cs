/*
 * An empty MonoBehaviour that adds no fields, methods or Unity callbacks.
 */
using UnityEngine;

public class GameObjectDisabledOnSceneSaving : MonoBehaviour
{
}
