/*
 * Shows one Item in a UI slot. SetItem keeps the item, writes its name and quantity into the two
 * Text fields, and picks a sprite from the item's name. GetItem returns the kept item.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts._01Commd
{
    public class ItemUI : MonoBehaviour
    {
        [SerializeField] private Text itemNameText;
        [SerializeField] private Text quantityText;
        [SerializeField] private Image itemImage;
        private Item currentItem;

        public void SetItem(Item item)
        {
            currentItem = item;
            itemNameText.text = item.Name;
            quantityText.text = item.Quantity.ToString();
            itemImage.sprite = GetItemSprite(item.Name);
        }

        public Item GetItem()
        {
            return currentItem;
        }

        Sprite GetItemSprite(string itemName)
        {
            // Every sprite under the Resources folder "GUI" is loaded on each call. Known names
            // map to fixed indices in that array, and any other name returns null, which is
            // assigned to the Image as is.
            Sprite[] sprites = Resources.LoadAll<Sprite>("GUI");
            if (itemName == "GoldCoins")
            {
                return sprites[21];
            }
            else if (itemName == "Masonry")
            {
                return sprites[22];
            }
            else if(itemName == "Love")
            {
                return sprites[20];
            }
            else if (itemName == "Spirit")
            {
                return sprites[26];
            }
            return null;
        }
    }
}
