/*
 * Each frame, moves the animated message to be the last sibling under its parent, so it draws
 * above the other UI siblings.
 */
using com.ui.uiloader;
using DG.Tweening;
using UnityEngine;

namespace com.game.ui
{
    public sealed class WndTopMessage : StandardViewMonoBehaviour
    {
        public DOTweenAnimation Animation;
        
        void Update()
        {
            if (Animation.transform.GetSiblingIndex() < Animation.transform.parent.childCount - 1)
                Animation.transform.SetAsLastSibling();
        }
    }
}
