using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Flies a burst of coins from this object to a coin counter, then counts the counter's text up to the player's balance.
/// </summary>
public class TokenFlyOver : MonoBehaviour
{
	public Transform parent;
	public GameObject coinSplashPrefab;
	public int numCoins = 10;
	public float spawnInterval = 0.05f;
	public float flyDuration = 0.6f;

	// isTokenBalUpdated: the player's balance already holds the won coins, the counter is brought up to it
	public void Fly(Transform dest, UnityEngine.UI.Text balanceText, bool isTokenBalUpdated = false)
	{
		UpdateMgr.Inst.StartSequence(gameObject, DoFly(dest, balanceText, isTokenBalUpdated));
	}

	IEnumerator DoFly(Transform dest, UnityEngine.UI.Text balanceText, bool isTokenBalUpdated)
	{
		long prevCoins = 0;
		if (balanceText != null)
		{
			long.TryParse(balanceText.text, NumberStyles.Number, CultureInfo.CurrentCulture, out prevCoins);
		}

		if (coinSplashPrefab != null && dest != null)
		{
			Vector3 start = transform.position;
			for (int i = 0; i < numCoins; i++)
			{
				GameObject coin = (GameObject)Instantiate(coinSplashPrefab, start, Quaternion.identity);
				coin.transform.SetParent(parent != null ? parent : transform, true);
				UpdateMgr.Inst.StartSequence(coin, DoFlyCoin(coin, start, dest));
				yield return spawnInterval;
			}
			yield return flyDuration;
		}

		if (isTokenBalUpdated && balanceText != null)
		{
			yield return DoAnimateTotalCoinsAndSFX(prevCoins, balanceText, true);
		}
	}

	IEnumerator DoFlyCoin(GameObject coin, Vector3 start, Transform dest)
	{
		for (float t = 0f; t < flyDuration; t += Time.deltaTime)
		{
			if (coin == null || dest == null)
			{
				yield break;
			}
			coin.transform.position = Vector3.Lerp(start, dest.position, t / flyDuration);
			yield return null;
		}
		Destroy(coin);
	}

	public IEnumerator DoAnimateTotalCoinsAndSFX(long prevCoins, UnityEngine.UI.Text balanceText, bool withSFX)
	{
		long newCoins = PlayerData.GetCoins();
		long diff = newCoins - prevCoins;
		if (diff < 0)
		{
			withSFX = false;
		}
		if (withSFX)
		{
			Jukebox.Inst.PlaySFX("SFX_tokenLoop", 1.0f);
		}

		for (float duration = 0.75f, t = 0f; t < duration; t += Time.deltaTime)
		{
			if (balanceText == null)
			{
				yield break;
			}
			balanceText.text = string.Format("{0:n0}", prevCoins + (long)(diff * (t / duration)));
			yield return null;
		}

		if (balanceText != null)
		{
			balanceText.text = string.Format("{0:n0}", newCoins);
		}
		if (withSFX)
		{
			Jukebox.Inst.FadeOutSFX("SFX_tokenLoop", 0.1f);
			Jukebox.Inst.PlaySFX("SFX_tokenLoopEnd", 1.0f);
		}
	}
}
