// Replacement for the CMF movement asset's CharacterInput: working, written from its callers in src/.
using UnityEngine;

namespace CMF
{
    // Movement input that the walker (and the game's LedgeGrabSystem) reads.
    public abstract class CharacterInput : MonoBehaviour
    {
        public abstract float GetHorizontalMovementInput();
        public abstract float GetVerticalMovementInput();
        public abstract bool IsJumpKeyPressed();
    }
}
