/*
 * Asks how many of one inventory stack to take out. A slider runs from 1 to the stack size and
 * starts at the full stack. Haul and Drop pass the chosen count to the static helpers on
 * Dialog_InventoryList, close this window, and open a new list while the pawn still carries
 * something. Cancel only closes.
 */
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace InventoryManagementCommand
{
    public class Dialog_DropAmount : Window
    {
        private readonly Thing item;
        private readonly Pawn pawn;
        /// <summary>
        /// Held within 1 and the stack count by the slider range, so the helpers never receive
        /// zero.
        /// </summary>
        private int dropCount;

        public override Vector2 InitialSize => new Vector2(420f, 210f);

        public Dialog_DropAmount(Thing item, Pawn pawn)
        {
            this.item = item;
            this.pawn = pawn;
            this.dropCount = item.stackCount;
            // Uses the same window settings as the list except for the bottom Close button,
            // because Cancel is drawn by hand.
            forcePause = true;
            closeOnAccept = false;
            closeOnCancel = false;
            closeOnClickedOutside = true;
            doCloseButton = false;
            doCloseX = true;
        }

        public override void OnCancelKeyPressed()
        {
            // Escape closes the window after the key event is marked used.
            Event.current?.Use();
            Close(true);
        }

        public override void DoWindowContents(Rect inRect)
        {
            Text.Font = GameFont.Small;
            Rect iconRect = new(20f, 10f, 55f, 55f);
            Widgets.ThingIcon(iconRect, item);
            Rect labelRect = new(85f, 15f, inRect.width - 105f, 25f);
            Widgets.Label(labelRect, item.LabelCap);
            Rect countRect = new(85f, 40f, inRect.width - 105f, 20f);
            GUI.color = Color.gray;
            // Shows chosen over total, for example "4 / 10".
            Widgets.Label(countRect, $"{dropCount} / {item.stackCount}");
            GUI.color = Color.white;
            float sliderY = 80f;
            Rect sliderLabelRect = new(20f, sliderY, 75f, 30f);
            Widgets.Label(sliderLabelRect, "InventoryManagementCommand.Amount".Translate() + ":");
            Rect sliderRect = new(95f, sliderY, inRect.width - 115f, 30f);
            // The slider returns a float, and rounding snaps it to whole units, so 3.6 becomes 4.
            // With a stack of 1, the range is 1 to 1.
            dropCount = Mathf.RoundToInt(Widgets.HorizontalSlider(sliderRect, dropCount, 1, item.stackCount, middleAlignment: true));
            float buttonHeight = 44f;
            float buttonSpacing = 8f;
            float buttonY = sliderY + 55f;
            // Three equal buttons share the width left after two 20-pixel side margins and two
            // 8-pixel gaps. A width of 384 gives (384 - 40 - 16) / 3 ≈ 109.3.
            float buttonWidth = (inRect.width - 20 * 2 - buttonSpacing * 2) / 3f;
            Rect haulButtonRect = new(20f, buttonY, buttonWidth, buttonHeight);
            Rect dropButtonRect = new(20f + buttonWidth + buttonSpacing, buttonY, buttonWidth, buttonHeight);
            Rect cancelButtonRect = new(20f + (buttonWidth + buttonSpacing) * 2, buttonY, buttonWidth, buttonHeight);
            if (Widgets.ButtonText(haulButtonRect, "InventoryManagementCommand.Haul".Translate()))
            {
                Dialog_InventoryList.TryHaulItem(item, dropCount);
                Close(true);
                // After the helper has run, the container is checked again, and the list comes
                // back only if something is still carried.
                if (pawn.inventory.innerContainer.Count > 0)
                {
                    Find.WindowStack.Add(new Dialog_InventoryList(pawn));
                }
            }
            if (Widgets.ButtonText(dropButtonRect, "InventoryManagementCommand.Drop".Translate()))
            {
                Dialog_InventoryList.DropItem(item, dropCount);
                Close(true);
                if (pawn.inventory.innerContainer.Count > 0)
                {
                    Find.WindowStack.Add(new Dialog_InventoryList(pawn));
                }
            }
            if (Widgets.ButtonText(cancelButtonRect, "CancelButton".Translate()))
            {
                // Closes without changing the inventory.
                Close(true);
            }
        }
    }
}
