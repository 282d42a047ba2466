/*
 * Adds a command button to a pawn that opens Dialog_InventoryList for that pawn. The button is
 * offered only to player-faction colonists under player control whose inventory exists and holds
 * at least one thing. In every other case the iterator yields nothing.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace InventoryManagementCommand
{
    public class CompInventoryManagementCommand : ThingComp
    {
        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            if (parent is not Pawn pawn)
            {
                yield break;
            }

            if (pawn.Faction != Faction.OfPlayer || !pawn.IsColonistPlayerControlled)
            {
                yield break;
            }

            if (pawn.inventory == null)
            {
                yield break;
            }

            // This check comes after the null test above because it reads through pawn.inventory.
            if (pawn.inventory.innerContainer.Count == 0)
            {
                yield break;
            }

            Command_Action command = new()
            {
                defaultLabel = "InventoryManagementCommand.Command".Translate(),
                defaultDesc = "InventoryManagementCommand.CommandDesc".Translate(),
                icon = TexCommand.DropCarriedPawn,
                action = delegate
                {
                    // The closure captures the pawn, so the dialog opens for the same pawn the
                    // button was built for.
                    Find.WindowStack.Add(new Dialog_InventoryList(pawn));
                }
            };
            yield return command;
        }
    }
}
