/*
 * Row for a ranked score line. SetValues fills position, name, score and flag texture, and
 * SetLineColor tints the three text labels but not the flag. Each control is optional, and an
 * unassigned one is skipped, so a row can lack any of them.
 */
using UnityEngine;

namespace ZenriRo
{
    public class ScoresListElement : BaseListElement
    {
        public dfLabel positionLabel;
        public dfLabel nameLabel;
        public dfLabel scoresLabel;
        public dfTextureSprite flagSprite;

        public void SetValues(int position, string name, int scores, Texture2D flag)
        {
            if (nameLabel != null)
            {
                nameLabel.Text = name;
            }
            if (scoresLabel != null)
            {
                scoresLabel.Text = "" + scores;
            }
            if (positionLabel != null)
            {
                positionLabel.Text = "" + position;
            }
            if (flagSprite != null)
            {
                // A null flag is assigned as is, replacing any texture set earlier.
                flagSprite.Texture = flag;
            }
        }

        public void SetLineColor(Color color)
        {
            if (nameLabel != null)
            {
                nameLabel.Color = color;
            }
            if (scoresLabel != null)
            {
                scoresLabel.Color = color;
            }
            if (positionLabel != null)
            {
                positionLabel.Color = color;
            }
        }
    }
}
