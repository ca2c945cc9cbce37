/*
 * Drop target that lets the local player feed a species from the watering hole by dragging an
 * arrow onto it during the FEEDING phase. Hovering toggles the arrow's target marker by whether
 * the species under it is a carnivore. CanDrop adds checks that the player may take a turn and
 * that the hole has food. OnDrop first tells the play space controller a feeding action happened,
 * then asks the game API to feed the species.
 */
namespace Evo.PlaySpace
{
    using Core;
    using Core.API;
    using UI;

    public class WateringHoleDroppable : Droppable
    {
        public WateringHoleDroppable()
        {
        }


        public override void OnHoverOver(Selectable selectObject, Draggable dragObject)
        {
            if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING)
            {
                ArrowDraggable  arrowDragObject = dragObject as ArrowDraggable;
                if (arrowDragObject == null)
                {
                    return;
                }
                EvoArrow        arrowObject     = arrowDragObject.ArrowObject;

                SpeciesSelectable speciesSelectable = selectObject as SpeciesSelectable;
                if (speciesSelectable != null)
                {
                    PSSpecies animal = speciesSelectable.Species;

                    UnityEngine.Transform markerTarget = arrowObject.targetMarker;

                    // The marker is shown for a non-carnivore if hidden and hidden for a carnivore
                    // if shown, so Enable and Disable are called only when the state changes; the
                    // other two combinations leave it as it is.
                    if (markerTarget.gameObject.activeSelf == false && animal.Species.IsCarnivore() == false)
                    {
                        arrowObject.EnableTargetMarker();
                    }
                    else if (markerTarget.gameObject.activeSelf && animal.Species.IsCarnivore())
                    {
                        arrowObject.DisableTargetMarker();
                    }
                }
            }
        }


        public override bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING)
            {
                ArrowDraggable      arrowDragObject         = dragObject as ArrowDraggable;
                SpeciesSelectable   animalSelectable        = selectObject as SpeciesSelectable;

                if (arrowDragObject == null || animalSelectable == null)
                {
                    return false;
                }

                PSSpecies           species                 = animalSelectable.Species;
                EvoApi              evoAdapter              = EvoManager.Instance.EvoAPI;
                IPlayer             localPlayer             = evoAdapter.GetLocalPlayer();

                // The phase test repeats the outer check; the hole needs at least one food, so a
                // count of 0 refuses the drop.
                return evoAdapter.ActivePhase == Phase.FEEDING && 
                       evoAdapter.CanTakeTurn(localPlayer) &&
                       species.Species.IsCarnivore() == false && 
                       evoAdapter.WateringHole.GetFood() > 0;
            }
            return false;
        }


        public override void OnDrop(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            // The as cast is used without a null check, so a selectable that is not a
            // SpeciesSelectable throws on the next line.
            SpeciesSelectable   animalSelectable    = selectObject as SpeciesSelectable;
            PSSpecies           species             = animalSelectable.Species;

            playSpaceController.OnLocalPlayerTookFeedingAction(false);
            EvoManager.Instance.EvoAPI.FeedFromWateringHole(species.Species, false);
        }
    }
}
