/*
 * Animates a trailing ellipsis on a Text label. Every frequency seconds a coroutine appends a dot,
 * up to three, and the next tick removes them, e.g. "Loading" → "Loading." → "Loading.." →
 * "Loading..." → "Loading".
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LabelLoadingDots : MonoBehaviour
{
    [SerializeField]
    private float frequency = 1f;

    private Text label;

    private int dotCount = 0;

    private Coroutine dotCoroutine;

    private void Awake()
    {
        label = GetComponent<Text>();
    }

    private void OnEnable()
    {
        dotCount = 0;
        dotCoroutine = StartCoroutine(DotCreator());
    }

    private void OnDisable()
    {
        if (null != dotCoroutine)
        {
            StopCoroutine(dotCoroutine);
        }
        RemoveDots();
    }

    private IEnumerator DotCreator()
    {
        while (true)
        {
            yield return new WaitForSeconds(frequency);
            if (dotCount < 3)
            {
                label.text += ".";
                dotCount++;
            }
            else
            {
                RemoveDots();
            }
        }
    }

    private void RemoveDots()
    {
        // Cuts dotCount trailing characters, which are the dots added since the last reset.
        // OnDisable calls it so the hidden label keeps no dots.
        label.text = label.text.Substring(0, label.text.Length - dotCount);
        dotCount = 0;
    }
}
