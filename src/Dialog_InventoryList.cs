/*
 * Shows a paused, scrolling window with one 50-pixel row per thing in a pawn's inventory
 * container, each with an icon, a truncated label and buttons. Weapons and apparel get an Equip
 * button, which calls EquipItem and then reopens the list if anything is left. Every row gets a
 * button that opens Dialog_DropAmount. TryHaulItem and DropItem, which that dialog calls, follow
 * one pattern: take out the whole stack or split off the count, place it near the owning pawn, and
 * put it back into the container if placement fails.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;
using UnityEngine;

namespace InventoryManagementCommand
{
    public class Dialog_InventoryList : Window
    {
        private readonly Pawn pawn;

        /// <summary>
        /// Passed by ref to the scroll view, so the offset carries over between frames.
        /// </summary>
        private Vector2 scrollPosition;

        private static readonly Vector2 WinSize = new Vector2(450f, 500f);

        public override Vector2 InitialSize => WinSize;

        public Dialog_InventoryList(Pawn pawn)
        {
            this.pawn = pawn;
            // Enter is not bound to closing and Escape is handled by the override below. Clicking
            // outside closes the window, and both a bottom Close button and a corner X are drawn.
            forcePause = true;
            closeOnAccept = false;
            closeOnCancel = false;
            closeOnClickedOutside = true;
            doCloseButton = true;
            doCloseX = true;
        }

        public override void OnCancelKeyPressed()
        {
            // The event is marked used before closing, so later handlers treat the key press as
            // consumed.
            Event.current?.Use();
            Close(true);
        }

        public override void DoWindowContents(Rect inRect)
        {
            // The list is copied from the container on each frame. The loop indexes this copy, so
            // EquipItem can remove things from the container partway through the loop.
            var items = pawn.inventory.innerContainer.ToList();
            float rowHeight = 50f;
            // Leaves 40 pixels below the scroll area for the bottom Close button.
            Rect outRect = new(0f, 0f, inRect.width, inRect.height - 40f);
            float viewHeight = items.Count * rowHeight;
            // The view is 16 pixels narrower than the outer rect to leave room for the scrollbar.
            // Its height is one row per thing: 12 things give 600 pixels, taller than the
            // 500-pixel window, so the view scrolls.
            Rect viewRect = new(0f, 0f, outRect.width - 16f, viewHeight);
            Widgets.BeginScrollView(outRect, ref scrollPosition, viewRect);
            float curY = 0f;
            for (int i = 0; i < items.Count; i++)
            {
                Thing item = items[i];
                Rect rowRect = new(0f, curY, viewRect.width, rowHeight);
                // Only even rows are shaded, which gives alternating row colours.
                if (i % 2 == 0)
                {
                    Widgets.DrawAltRect(rowRect);
                }
                bool isWeapOrApp = item.def.IsWeapon || item.def.IsApparel;
                int buttonCount = isWeapOrApp ? 2 : 1;
                float buttonWidth = 110f;
                float buttonSpacing = 4f;
                // A weapon or apparel row gets two buttons, 110 * 2 + 4 = 224 pixels wide. Any
                // other row gets one button, 110 pixels. The buttons sit against the right edge,
                // and the label area ends 6 pixels before them.
                float totalButtonWidth = buttonWidth * buttonCount + buttonSpacing * (buttonCount - 1);
                Rect buttonsRect = new(viewRect.width - totalButtonWidth, curY, totalButtonWidth, rowHeight);
                Rect labelRect = new(0f, curY, viewRect.width - totalButtonWidth - 6f, rowHeight);
                Rect iconRect = new(5f, curY + 5f, 40f, 40f);
                Widgets.ThingIcon(iconRect, item);
                float textX = 55f;
                // Text starts at x 55, right of the 40-pixel icon, and keeps a 5-pixel margin on
                // the right.
                float textWidth = labelRect.width - textX - 5f;
                Rect textRect = new(textX, curY + 5f, textWidth, 20f);
                string label = TruncateText(item.LabelCap, textRect.width);
                Widgets.Label(textRect, label);
                // The tooltip covers the whole label area and shows the full label, because the
                // drawn label may be cut short.
                TooltipHandler.TipRegion(labelRect, item.LabelCap);
                float startX = buttonsRect.x;
                int buttonIndex = 0;
                if (isWeapOrApp)
                {
                    Rect equipButtonRect = new(startX + (buttonWidth + buttonSpacing) * buttonIndex, curY + 8f, buttonWidth, 34f);
                    buttonIndex++;
                    if (Widgets.ButtonText(equipButtonRect, "InventoryManagementCommand.Equip".Translate()))
                    {
                        EquipItem(item, pawn);
                        // This window closes, and a new list is opened only when the container
                        // still holds something. Once the container is empty, the window just
                        // closes.
                        Close(true);
                        if (pawn.inventory.innerContainer.Count > 0)
                        {
                            Find.WindowStack.Add(new Dialog_InventoryList(pawn));
                        }
                    }
                }
                Rect haulDropButtonRect = new(startX + (buttonWidth + buttonSpacing) * buttonIndex, curY + 8f, buttonWidth, 34f);
                if (Widgets.ButtonText(haulDropButtonRect, "InventoryManagementCommand.HaulAndDrop".Translate()))
                {
                    Find.WindowStack.Add(new Dialog_DropAmount(item, pawn));
                }
                curY += rowHeight;
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Returns the text unchanged if it fits. Otherwise it removes one character at a time from
        /// the end until the text plus "..." fits at the current font. If even "..." is too wide,
        /// the loop empties the text and "..." alone is returned.
        /// </summary>
        private static string TruncateText(string text, float maxWidth)
        {
            if (Text.CalcSize(text).x <= maxWidth)
            {
                return text;
            }
            string truncated = text;
            while (truncated.Length > 0 && Text.CalcSize(truncated + "...").x > maxWidth)
            {
                truncated = truncated[..^1];
            }
            return truncated + "...";
        }

        public static void TryHaulItem(Thing item, int count)
        {
            if (item == null || count <= 0)
            {
                return;
            }
            // The item's holder's holder must be a pawn, or nothing happens.
            if (item.ParentHolder?.ParentHolder is not Pawn owningPawn)
            {
                return;
            }
            Thing target;
            // A count at or above the stack size takes the whole thing out. With a stack of 10 and
            // a count of 4, 4 are split off and 6 stay carried.
            if (item.stackCount <= count)
            {
                owningPawn.inventory.innerContainer.Remove(item);
                target = item;
            }
            else
            {
                target = item.SplitOff(count);
                if (target == null)
                {
                    return;
                }
            }
            // If no nearby cell accepts the thing, it goes back into the inventory and no haul is
            // ordered. Both inner paths return.
            if (!GenPlace.TryPlaceThing(target, owningPawn.Position, owningPawn.Map, ThingPlaceMode.Near, out Thing placed))
            {
                if (!owningPawn.inventory.innerContainer.TryAdd(target))
                {
                    return;
                }
                return;
            }
            target = placed;

            // The placed thing is unforbidden so the haul job can pick it up.
            target.SetForbidden(false, false);
            // Looks for a storage cell better than Unstored for the pawn's faction. If none
            // exists, the thing stays on the ground and a message is shown.
            if (!StoreUtility.TryFindBestBetterStoreCellFor(target, owningPawn, owningPawn.Map, StoragePriority.Unstored, owningPawn.Faction, out IntVec3 storeCell))
            {
                Messages.Message("InventoryManagementCommand.NoStorage".Translate(), MessageTypeDefOf.RejectInput, historical: false);
                return;
            }
            Job job = HaulAIUtility.HaulToCellStorageJob(owningPawn, target, storeCell, fitInStoreCell: false);
            if (job != null)
            {
                // Given as an ordered job, so it takes over from the pawn's current work.
                owningPawn.jobs.TryTakeOrderedJob(job, JobTag.Misc);
            }
        }

        /// <summary>
        /// Moves one unit from the inventory onto the pawn. A stack above 1 has one unit split off
        /// and the rest stays carried. A single thing is removed from the container whole.
        /// </summary>
        public static void EquipItem(Thing item, Pawn pawn)
        {
            if (item == null || pawn == null)
            {
                return;
            }
            Thing equipTarget;
            if (item.stackCount > 1)
            {
                equipTarget = item.SplitOff(1);
                if (equipTarget == null)
                {
                    return;
                }
            }
            else
            {
                pawn.inventory.innerContainer.Remove(item);
                equipTarget = item;
            }
            if (equipTarget.def.IsWeapon)
            {
                if (equipTarget is ThingWithComps weaponsItem)
                {
                    if (pawn.equipment.Primary != null)
                    {
                        // The current primary weapon is dropped at the pawn's position first, so
                        // the new weapon becomes the primary.
                        pawn.equipment.TryDropEquipment(pawn.equipment.Primary, out _, pawn.Position);
                    }
                    pawn.equipment.AddEquipment(weaponsItem);
                }
            }
            else if (equipTarget.def.IsApparel)
            {
                if (equipTarget is Apparel apparelItem)
                {
                    // With dropReplacedApparel set, any worn apparel that the new piece replaces
                    // is dropped.
                    pawn.apparel.Wear(apparelItem, dropReplacedApparel: true, locked: false);
                }
            }
        }

        /// <summary>
        /// Uses the same holder lookup and split rules as TryHaulItem but orders no haul. On
        /// successful placement the things are unforbidden and the def's drop sound plays. If
        /// placement fails, they go back into the inventory.
        /// </summary>
        public static void DropItem(Thing item, int count)
        {
            if (item == null || count <= 0)
            {
                return;
            }
            if (item.ParentHolder?.ParentHolder is not Pawn owningPawn)
            {
                return;
            }
            Thing target;
            if (item.stackCount <= count)
            {
                owningPawn.inventory.innerContainer.Remove(item);
                target = item;
            }
            else
            {
                target = item.SplitOff(count);
                if (target == null)
                {
                    return;
                }
            }
            if (GenPlace.TryPlaceThing(target, owningPawn.Position, owningPawn.Map, ThingPlaceMode.Near, out Thing placed))
            {
                placed.SetForbidden(false, false);
                placed.def.soundDrop?.PlayOneShot(new TargetInfo(placed.Position, owningPawn.Map));
            }
            else
            {
                if (!owningPawn.inventory.innerContainer.TryAdd(target))
                {
                    return;
                }
            }
        }
    }
}
