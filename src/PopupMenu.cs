/*
 * Runs a context menu built from pooled button, label and divider objects. Callers call Clear, add
 * entries in the order they should appear, then call OpenMenu. OpenMenu shows the menu at the
 * mouse and, after a short delay, clamps it inside the viewport. CloseMenu returns every entry to
 * its pool and hides the menu by scaling it to zero. IsOpen lets other code find out whether the
 * menu is showing.
 */
using Chaos.Pool;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chaos.UI
{
    public class PopupMenu : Singleton<PopupMenu>
    {
        [SerializeField]
        private PopupMenuLabel labelTemplate;
        [SerializeField]
        private PopupMenuElement dividerTemplate;
        [SerializeField]
        private PopupMenuButton buttonTemplate;

        [SerializeField]
        private RectTransform viewportTransform;
        [SerializeField]
        private RectTransform contentTransform;

        private List<PopupMenuElement> elements = new List<PopupMenuElement>();
        /// <summary>
        /// Holds the allowed range for the menu's position as (minX, minY, maxX, maxY) in world
        /// space, and UpdateBounds fills it.
        /// </summary>
        private Vector4 positionClamp = Vector4.zero;
        private RectTransform tr;

        public bool IsOpen { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            tr = transform as RectTransform;
            // The menu is hidden by zero scale instead of deactivation, so the object stays active
            // while closed.
            tr.localScale = Vector3.zero;

            // One pool is made for each entry type, with 2 labels, 8 buttons and 2 dividers made
            // up front.
            InstantiatePool.CreateCollection<PopupMenuLabel>(labelTemplate.gameObject, 2);
            InstantiatePool.CreateCollection<PopupMenuButton>(buttonTemplate.gameObject, 8);
            InstantiatePool.CreateCollection<PopupMenuElement>(dividerTemplate.gameObject, 2);
        }

        public void Clear()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                PopupMenuElement element = elements[i];
                // Each entry goes back to the pool of its concrete type. Buttons and labels are
                // checked before the base type because both derive from PopupMenuElement.
                if (element is PopupMenuButton button)
                {
                    InstantiatePool.Free(ref button);
                }
                else if (element is PopupMenuLabel label)
                {
                    InstantiatePool.Free(ref label);
                }
                else if (element != null)
                {
                    InstantiatePool.Free(ref element);
                }
            }
            elements.Clear();
        }

        public void AddButton(string text, string tooltip, Action action)
        {
            PopupMenuButton button = InstantiatePool.Get<PopupMenuButton>();
            button.SetButton(text, tooltip, action);
            button.gameObject.SetActive(true);
            // Every entry type is placed under the button template's parent and moved to the end,
            // so the order of the Add calls is the order shown.
            button.transform.parent = buttonTemplate.transform.parent;
            button.transform.localScale = Vector3.one;
            button.transform.SetAsLastSibling();
            elements.Add(button);
        }

        public void AddLabel(string text)
        {
            PopupMenuLabel label = InstantiatePool.Get<PopupMenuLabel>();
            label.SetText(text);
            label.gameObject.SetActive(true);
            label.transform.parent = buttonTemplate.transform.parent;
            label.transform.localScale = Vector3.one;
            label.transform.SetAsLastSibling();
            elements.Add(label);
        }

        public void AddDivider()
        {
            PopupMenuElement divider = InstantiatePool.Get<PopupMenuElement>();
            divider.gameObject.SetActive(true);
            divider.transform.parent = buttonTemplate.transform.parent;
            divider.transform.localScale = Vector3.one;
            divider.transform.SetAsLastSibling();
            elements.Add(divider);
        }

        public void OpenMenu()
        {
            // With no entries the menu is not shown and IsOpen stays false.
            if (elements.Count > 0)
            {
                tr.position = Input.mousePosition;
                tr.localScale = Vector3.one;
                tr.SetAsLastSibling();
                IsOpen = true;

                // The clamp runs 0.1 seconds later, so it uses the size the menu has by then.
                InvokeHandler.Invoke(this, MoveWithinScreenBounds, 0.1f);
            }
        }

        public void CloseMenu()
        {
            Clear();
            tr.localScale = Vector3.zero;
            IsOpen = false;
        }

        public void MoveWithinScreenBounds()
        {
            UpdateBounds();
            ClampPosition(tr.position);
        }

        public void ClampPosition(Vector3 position)
        {
            position.x = Mathf.Clamp(position.x, positionClamp.x, positionClamp.z);
            position.y = Mathf.Clamp(position.y, positionClamp.y, positionClamp.w);
            tr.position = position;
        }

        private void UpdateBounds()
        {
            // The menu size is scaled by the content's scale, so a scaled menu gets matching
            // bounds.
            float sizeX = tr.sizeDelta.x * contentTransform.localScale.x;
            float sizeY = tr.sizeDelta.y * contentTransform.localScale.y;
            // The bounds are found in the viewport's local space, measured from its pivot. The
            // minimum is the viewport's height down, raised by the menu height, and the maximum is
            // the viewport's width across, reduced by the menu width. For example, an 800x600
            // viewport and a 200x100 menu at scale 1 give local bounds from (0,-500) to (600,0)
            // before they are turned into world space.
            var min = viewportTransform.TransformPoint(new Vector3(0f, -viewportTransform.rect.height + sizeY));
            var max = viewportTransform.TransformPoint(new Vector3(viewportTransform.rect.width - sizeX, 0f));
            positionClamp.x = min.x;
            positionClamp.y = min.y;
            positionClamp.z = max.x;
            positionClamp.w = max.y;
        }
    }
}
