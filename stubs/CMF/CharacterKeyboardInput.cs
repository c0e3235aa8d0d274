// Replacement for the CMF movement asset's CharacterKeyboardInput: working, written from its callers in src/.
using UnityEngine;

namespace CMF
{
    // The player's keyboard: the "Horizontal"/"Vertical" axes and Space for jump.
    public class CharacterKeyboardInput : CharacterInput
    {
        public override float GetHorizontalMovementInput()
        {
            return Input.GetAxis("Horizontal");
        }

        public override float GetVerticalMovementInput()
        {
            return Input.GetAxis("Vertical");
        }

        public override bool IsJumpKeyPressed()
        {
            return Input.GetKey(KeyCode.Space);
        }
    }
}
