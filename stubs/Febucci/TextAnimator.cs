// Stand-in for Febucci's Text Animator (TAnimCore, TypewriterCore): the typewriter that shows a line on the TMP_Text of its GameObject.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace Febucci.UI.Core;

public class TAnimCore : MonoBehaviour
{
    public void SetText(string text) => GetComponent<TMP_Text>().text = text;
}

public class TypewriterCore : MonoBehaviour
{
    public TAnimCore TextAnimator => GetComponent<TAnimCore>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText(string text)
    {
        var animator = TextAnimator;
        if (animator != null) animator.SetText(text);
        else GetComponent<TMP_Text>().text = text;
    }
}
