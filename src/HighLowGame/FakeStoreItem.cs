/*
 * Links a store button to FakeStore.Buy with this item's serialized amount. The store is found by
 * a scene search on each click.
 */
using UnityEngine;
using UnityEngine.UI;
namespace HighLowGame
{
    public class FakeStoreItem : MonoBehaviour
    {
        [SerializeField]
        private int amount;
        // Use this for initialization
        void Start()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                FindObjectOfType<FakeStore>().Buy(amount);
            });
        }
    }
}
