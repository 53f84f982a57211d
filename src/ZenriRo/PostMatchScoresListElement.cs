/*
 * Post-match score row. SetValues writes the name and three counts as decimal text, and
 * SetLineColor paints all four labels one color. Every label field must be assigned before either
 * call.
 */
using UnityEngine;

namespace ZenriRo
{
    public class PostMatchScoresListElement : BaseListElement
    {
        public dfLabel nameLabel;
        public dfLabel fragsLabel;
        public dfLabel deathsLabel;
        public dfLabel coinsLabel;

        public void SetValues(string name, int frags, int deaths, int coins)
        {
            nameLabel.Text = name;
            fragsLabel.Text = "" + frags;
            deathsLabel.Text = "" + deaths;
            coinsLabel.Text = "" + coins;
        }

        public void SetLineColor(Color color)
        {
            nameLabel.Color = color;
            fragsLabel.Color = color;
            deathsLabel.Color = color;
            coinsLabel.Color = color;
        }
    }
}
