using UnityEngine;

    /// <summary>
    /// displays X icons when an ability is met or unmet due to enough Actions (or mana?) available
    /// </summary>
    public class ActionCostBox : MonoBehaviour
    {
        /// <summary>
        /// Exactly one of the two icons is active after IsMet.
        /// </summary>
        public GameObject costMetIcon;
        public GameObject costNotMetIcon;

        public void IsMet(bool isMet)
        {
            if (isMet) {
                costMetIcon.SetActive(true);
                costNotMetIcon.SetActive(false);
            } else {
                costMetIcon.SetActive(false);
                costNotMetIcon.SetActive(true);
            }
        }

    }
