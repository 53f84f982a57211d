/*
 * Styles the end-of-match popup for a win or a loss. The wings and the inherited messageLabel turn
 * green or red, and the wing sprites are flipped vertically on a loss and unflipped on a win.
 */
using UnityEngine;

namespace ZenriRo
{
    public class EndMatchPopupWindow : PopupWindow
    {
        public dfSprite leftWingSprite;
        public dfSprite rightWingSprite;

        public void SetValues(bool isWin)
        {
            Color greenColor = Color.green;
            Color redColor = Color.red;

            if (isWin)
            {
                leftWingSprite.Color = greenColor;
                rightWingSprite.Color = greenColor;
                messageLabel.Color = greenColor;

                // AND-NOT clears only the FlipVertical bit, so a horizontal flip set on the sprite
                // stays in place.
                leftWingSprite.Flip = leftWingSprite.Flip & ~dfSpriteFlip.FlipVertical;
                rightWingSprite.Flip = rightWingSprite.Flip & ~dfSpriteFlip.FlipVertical;
            } 
            else
            {
                leftWingSprite.Color = redColor;
                rightWingSprite.Color = redColor;
                messageLabel.Color = redColor;

                // OR-ing in the flip keeps any existing flip flags; a later win clears it again.
                leftWingSprite.Flip = leftWingSprite.Flip | dfSpriteFlip.FlipVertical;
                rightWingSprite.Flip = rightWingSprite.Flip | dfSpriteFlip.FlipVertical;
            }
        }
    }
}
