// Stand-in for the game's own assembly (Rhythm Animal Cafe): Settlement (the level result screen); just enough for the plugin to run outside the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MoreMountains.Feedbacks;
using Salt;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Settlement
{
    public class SettlementUI : MonoBehaviour
    {
        public class Data { }

        public CanvasGroup panelCanvasGroup;
        public List<MMF_Player> showFeedbacks = new List<MMF_Player>();
        public UnityEvent<Data> onReceiveData = new UnityEvent<Data>();

        // Applies the result data, then plays the show feedbacks in order (each completes at once here).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task ShowAsync(Data data)
        {
            onReceiveData.Invoke(data);
            foreach (MMF_Player feedback in showFeedbacks)
                if (feedback != null) feedback.PlayFeedbacks();
            return Task.CompletedTask;
        }
    }

    public class SettlementTopBar : MonoBehaviour
    {
        public TMP_Text chapterNameText, levelNameText;
    }

    public class SettlementLeftPanel : MonoBehaviour
    {
        public TMP_Text descriptionText;
    }

    public class SettlementRankIconDatabase
    {
        public class RankIcon
        {
            public SettlementData.Rank rank;
            public Sprite icon;
        }

        public Sprite normalTripleSIcon;
        public List<RankIcon> rankIcons = new List<RankIcon>();
    }

    public class SettlementRightPanel : MonoBehaviour
    {
        public TMP_Text scoreText, bestScoreLabelText, bestScoreText;
        public TMP_Text perfectText, goodText, missText, lateText;
        public Image rankIcon;
        public SettlementRankIconDatabase rankIconDatabase;
    }

    public class SettlementButtonGroup : MonoBehaviour
    {
        public UIButton retryButton, continueButton;
    }

    public class SettlementData
    {
        public enum Rank { NONE, SS, S, A, B, C }
    }
}
