/*
 * Fills one FAQ list row with the translated question and answer text from a config entry, and
 * does nothing when the entry is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class VIPFaqListItemController : MonoBehaviour
{
	public UnityEngine.UI.Text questionTxt;
	public UnityEngine.UI.Text answerTxt;

	public void Initialize(VIPFaq faqCfg)
	{
		if (faqCfg == null)
		{
			return;
		}

		questionTxt.text = Text.Inst.TranslateIfContains(faqCfg.questionId);
		answerTxt.text = Text.Inst.TranslateIfContains(faqCfg.answerId);
	}
}
