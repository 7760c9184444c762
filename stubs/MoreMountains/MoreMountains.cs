// Stand-in for More Mountains' tools and feedbacks (MMSingleton, MMF_Player, MMFeedbacksEvents): a component singleton and a feedback player that reports completion.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Tools
{
    public class MMSingleton<T> : MonoBehaviour where T : Component
    {
        static T s_instance;

        // Null again once the instance is destroyed.
        public static T Current => (UnityEngine.Object)s_instance == null ? null : s_instance;

        protected virtual void Awake() => s_instance = this as T;
    }
}

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacksEvents
    {
        public UnityEvent OnComplete = new UnityEvent();
    }

    public class MMF_Player : MonoBehaviour
    {
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        // Nothing to animate here: the feedbacks complete at once.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayFeedbacks() => Events.OnComplete.Invoke();
    }
}
