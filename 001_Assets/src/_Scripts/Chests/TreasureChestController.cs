/*
 * Shows one of four chest objects at a time: each Enable method activates its own chest and
 * deactivates the other three, so the most recent call decides which chest is visible. Every
 * method touches all four references, so all four must be assigned before any call.
 */
using UnityEngine;

public class TreasureChestController : MonoBehaviour {

    public GameObject woodChest;
    public GameObject goldChest;
    public GameObject ancientChest;
    public GameObject specialChest;

    public void EnableWoodChest()
    {
        this.woodChest.SetActive(true);
        this.goldChest.SetActive(false);
        this.ancientChest.SetActive(false);
        this.specialChest.SetActive(false);
    }

    public void EnableGoldChest()
    {
        this.woodChest.SetActive(false);
        this.goldChest.SetActive(true);
        this.ancientChest.SetActive(false);
        this.specialChest.SetActive(false);
    }

    public void EnableAncientChest()
    {
        this.woodChest.SetActive(false);
        this.goldChest.SetActive(false);
        this.ancientChest.SetActive(true);
        this.specialChest.SetActive(false);
    }
    public void EnableSpecialChest()
    {
        this.woodChest.SetActive(false);
        this.goldChest.SetActive(false);
        this.ancientChest.SetActive(false);
        this.specialChest.SetActive(true);
    }

}
