/*
 * Rebuilds the shop's pet list on each Show: clears the group, then adds one item per pet config
 * marked owned and selected.
 */
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// 商店宠物列表界面
    /// </summary>
    public class PetListPanel : UIItemBase
    {
        public RectTransform itemGroup;
        public GameObject petItemUIPfb;

        public override void Show()
        {
            base.Show();
            // Deferred destroy, so the old items remain until the frame ends.
            MarkTools.RemoveChild(itemGroup, false);
            var playerData = DataManager.Instance.PlayerData;
            foreach (var petCfg in DataManager.Instance.PetCfgData.PetCfgs)
            {
                var item = Instantiate(petItemUIPfb, itemGroup, false);
                item.GetComponent<PetBuyItem>().Init(playerData.Pets.Contains(petCfg.Id), petCfg, playerData.PetId == petCfg.Id);
            }
        }
    }
}
