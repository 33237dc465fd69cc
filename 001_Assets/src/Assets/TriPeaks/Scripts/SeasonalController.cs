using UnityEngine;

// The season's decorations of the table: the tikis' Christmas hats, a seasonal card back and the seasonal FX.
// season names the season on now ("Christmas"), empty for none.
public class SeasonalController : MonoBehaviour
{
    public static SeasonalController Inst;

    public string season;

    public GameObject[] christmasTikiGOs = new GameObject[3];
    public Color santaHatDayColor = Color.white;
    public Color santaHatNightColor = Color.white;
    public Color santaHatSunsetColor = Color.white;

    public Texture2D seasonalCardBack;

    public GameObject[] seasonalFX = new GameObject[0];

    void Awake()
    {
        Inst = this;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    // Puts up the decorations of the season on now.
    public void CheckSeasonal()
    {
        bool christmas = season == "Christmas";
        for (int i = 0; i < christmasTikiGOs.Length; i++)
        {
            if (christmasTikiGOs[i] != null)
            {
                christmasTikiGOs[i].SetActive(christmas);
            }
        }

        bool seasonOn = !string.IsNullOrEmpty(season);
        for (int i = 0; i < seasonalFX.Length; i++)
        {
            seasonalFX[i].SetActive(seasonOn);
        }
    }

    public void ClearFX()
    {
        for (int i = 0; i < seasonalFX.Length; i++)
        {
            seasonalFX[i].SetActive(false);
        }
    }

    // Gives the card the seasonal back; false when the season has none.
    public bool SetSeasonalCardBack(Card card)
    {
        if (seasonalCardBack == null)
        {
            return false;
        }
        card.backRenderer.material.SetTexture("_MainTex", seasonalCardBack);
        return true;
    }
}
