/*
 * Shows Raltero and Gartania account balances on three labels and raises Selected with the chosen
 * ProxyContextType when one of the two context handlers is called. Accounts passed to
 * SetUserAccounts before Start are stored and applied once Start has found the labels. Until then
 * the labels are null and each write is skipped. After listeners are notified, the stored accounts
 * are cleared.
 */
using UnityEngine;
using System;
using Raltero.Utils.Events;
using Raltero.Network;
using Raltero.Api;

public class ContextPickerPrefab : MonoBehaviour {
    UILabel ralteroTokenBalanceLabel;
    UILabel ralteroOodlesBalanceLabel;
    UILabel gartaniaTokenBalanceLabel;
    UserAccounts userAccounts;

    /// <summary>
    /// Backing delegate for Selected. OnSelected checks it for null because it stays null until a
    /// listener is added.
    /// </summary>
    EventHandler<ValueChangedEventArgs<ProxyContextType>> selectedListeners;
    public event EventHandler<ValueChangedEventArgs<ProxyContextType>> Selected {
        add { selectedListeners += value; }
        remove { selectedListeners -= value; }
    }

	// Use this for initialization
	void Start () {
        GameObject ralteroGameObject = UnityUtils.FindChild(gameObject, "RALTERO");
        ralteroOodlesBalanceLabel = UnityUtils.FindComponent<UILabel>(ralteroGameObject, "Oodles Balance Label");
        ralteroTokenBalanceLabel = UnityUtils.FindComponent<UILabel>(ralteroGameObject, "Token Balance Label");
        GameObject gartaniaGameObject = UnityUtils.FindChild(gameObject, "GARTANIA");
        gartaniaTokenBalanceLabel = UnityUtils.FindComponent<UILabel>(gartaniaGameObject, "Token Balance Label");
        // Applies any accounts stored by an earlier SetUserAccounts call, which ran before the
        // labels existed. A null field makes this a no-op.
        UpdateUserAccounts(userAccounts);
        ((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity();
	}

    public void SetUserAccounts(UserAccounts userAccounts) {
        UpdateUserAccounts(this.userAccounts = userAccounts);
    }
    /// <summary>
    /// A missing RalteroUser or GartaniaUser sets its labels to "0". Otherwise balances are written
    /// with group separators, e.g. 1234567 becomes 1,234,567 where the culture uses a comma.
    /// </summary>
    void UpdateUserAccounts(UserAccounts userAccounts) {
        if (userAccounts == null) {
            return;
        }
        if (userAccounts.RalteroUser != null) {
            if (ralteroOodlesBalanceLabel != null) {
                ralteroOodlesBalanceLabel.text = string.Format("{0:#,###}", userAccounts.RalteroUser.OodlesBalance);
            }
            if (ralteroTokenBalanceLabel != null) {
                ralteroTokenBalanceLabel.text = string.Format("{0:#,###}", userAccounts.RalteroUser.TokenBalance);
            }
        }
        else {
            if (ralteroOodlesBalanceLabel != null) {
                ralteroOodlesBalanceLabel.text = "0";
            }
            if (ralteroTokenBalanceLabel != null) {
                ralteroTokenBalanceLabel.text = "0";
            }
        }
        if (userAccounts.GartaniaUser != null) {
            if (gartaniaTokenBalanceLabel != null) {
                gartaniaTokenBalanceLabel.text = string.Format("{0:#,###}", userAccounts.GartaniaUser.TokenBalance);
            }
        }
        else {
            if (gartaniaTokenBalanceLabel != null) {
                gartaniaTokenBalanceLabel.text = "0";
            }
        }
    }

    public void OnRalteroContextSelected() {
        OnSelected(ProxyContextType.RALTERO);
    }

    public void OnGartaniaContextSelected() {
        OnSelected(ProxyContextType.GARTANIA);
    }

    void OnSelected(ProxyContextType contextType) {
        if (selectedListeners != null) {
            selectedListeners(this, new ValueChangedEventArgs<ProxyContextType>(contextType));
        }
        this.userAccounts = null;
    }
}
