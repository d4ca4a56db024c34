/*
 * Shows short-lived text popups built from a template object, and keeps a static queue of messages
 * that RunQueue shows later. CreatePopupMessage clones the template under the same parent and
 * schedules the clone to be destroyed after the given number of seconds. Shown popups are listed
 * in activeElements, which OnDestroyed and OnGameStopped keep up to date.
 */
using Chaos.UI.Components;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Chaos.UI
{
    public class PopupHandler : Singleton<PopupHandler>
    {
        /// <summary>
        /// Queued messages wait here until RunQueue shows them. QueueMessage refuses text that is
        /// already queued, so no duplicates wait at once.
        /// </summary>
        private static List<KeyValuePair<string, int>> queuedMessages = new List<KeyValuePair<string, int>>();

        [SerializeField]
        private GameObject popupObject;

        [SerializeField]
        private GameObject tooltipObject;

        private List<PopupElement> activeElements = new List<PopupElement>();

        public static GameObject TooltipTemplate => Instance.tooltipObject;

        private void OnGameStopped()
        {
            // The loop runs backwards and destroys each remaining popup before the list is
            // emptied.
            for (int i = activeElements.Count - 1; i >= 0; i--)
            {
                Destroy(activeElements[i].gameObject);
            }
            activeElements.Clear();
        }

        public static void QueueMessage(string text, int duration)
        {
            // Duplicates are detected by text only, so a second copy with a different duration is
            // dropped as well.
            if (queuedMessages.Any(x => x.Key == text))
            {
                return;
            }

            queuedMessages.Add(new KeyValuePair<string, int>(text, duration));
        }

        public static void RunQueue()
        {
            foreach (var message in queuedMessages)
            {
                CreatePopupMessage(message.Key, message.Value);
            }
            queuedMessages.Clear();
        }

        public static void CreatePopupMessage(string text, int duration = 5)
        {
            // Null or empty text creates no popup.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var popupElement = Instantiate(Instance.popupObject).GetComponent<PopupElement>();

            popupElement.transform.SetParent(Instance.popupObject.transform.parent, false);
            // Each new popup becomes the first child under the template's parent, ahead of the
            // popups already shown.
            popupElement.transform.SetAsFirstSibling();
            popupElement.SetText(text);
            // The clone is destroyed after duration seconds, and it stays in activeElements until
            // OnDestroyed removes it.
            Destroy(popupElement.gameObject, duration);

            Instance.activeElements.Add(popupElement);
        }

        public static void OnDestroyed(PopupElement element)
        {
            Instance.activeElements.Remove(element);
        }
    }
}
