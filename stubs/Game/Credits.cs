// Stand-in for the game's own assembly (Rhythm Animal Cafe): Credits (the acknowledgments page); just enough for the plugin to run outside the game.
using TMPro;
using UnityEngine;

namespace Credits
{
    public class CreditsContainer : MonoBehaviour { }

    public class CreditsGroup : MonoBehaviour
    {
        public TMP_Text groupNameText;
    }

    public class CreditsSingleNameList : MonoBehaviour { }

    public class CreditsDoubleNameList : MonoBehaviour { }
}
