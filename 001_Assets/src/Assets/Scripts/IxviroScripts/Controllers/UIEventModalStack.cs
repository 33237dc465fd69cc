/*
 * Holds one scene-wide stack of open modal transforms and the button currently responding. Buttons
 * call CanBtnRespond before reacting, and dialogs push and pop themselves. Awake registers the
 * first instance as Inst and OnDestroy clears it.
 */
using System.Collections.Generic;
using Raltero.Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixviro.V1_1
{
	public class UIEventModalStack : MonoBehaviour
	{
		public static UIEventModalStack Inst;
		public string[] stackElements;

		private Stack<Transform> modalStack = new Stack<Transform>();

		public Transform curRespondingBtnTran;

		private void Awake()
		{
			if (null == Inst)
			{
				Inst = this;
			}
			else
			{
				TPL.Error("Duplicated UI Modal stack");
			}
		}

		private void OnDestroy()
		{
			if (this == Inst)
			{
				Inst = null;
			}
		}

		public void Push(Transform trans)
		{
			modalStack.Push(trans);
		}

		/// <summary>
		/// The entry is removed wherever it sits and the others keep their order. For example, with
		/// A, B, C (C on top), Pop(B) pops C, finds B and pushes C back, giving A, C. The result is
		/// false if the stack is empty or the entry is not found.
		/// </summary>
		public bool Pop(Transform trans_)
		{
			if (0 == modalStack.Count)
			{
				return false;
			}
			var inStack = false;
			if (trans_ == modalStack.Peek())
			{
				modalStack.Pop();
				inStack = true;
			}
			else
			{
				Stack<Transform> tempStack = new Stack<Transform>();
				while (0 < modalStack.Count)
				{
					var curPeak = modalStack.Pop();
					if (curPeak == trans_)
					{
						inStack = true;
						break;
					}
					tempStack.Push(curPeak);
				}

				while (0 < tempStack.Count)
				{
					modalStack.Push(tempStack.Pop());
				}
			}

			return inStack;
		}

		public bool UnsetCurBtn(Transform tran)
		{
			if (curRespondingBtnTran == tran)
			{
				curRespondingBtnTran = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A button may respond only when no other button is responding and there is no modal or it
		/// lies under the top one.
		/// </summary>
		public bool CanBtnRespond(Transform tran)
		{
			if (null != curRespondingBtnTran)
			{
				return false;
			}

			if (0 >= modalStack.Count)
			{
				return true;
			}

			var topTran = modalStack.Peek();
			return null == topTran || tran.IsChildOf(topTran);
		}

		public void SetCurButton(Transform tran)
		{
			curRespondingBtnTran = tran;
		}

		private void Start()
		{
			// This removes a StandaloneInputModule on the same object.
			var sm = GetComponent<StandaloneInputModule>();
			if (sm)
			{
				Destroy(sm);
			}
		}
	}
}
