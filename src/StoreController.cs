/*
 * A lazily created singleton wraps AppStore for three coin packs. Init registers the product ids,
 * and the Buy methods request a purchase only once the store reports ready. The purchase callback
 * then credits the matching coins through CoinManager.
 */
using UnityEngine;

public class StoreController 
{
    #region Private Properties

    private const string DOMICOINS_500 = "alsator.games.domino3d.500domicoins";
    private const string DOMICOINS_2000 = "alsator.games.domino3d.2000domicoins";
    private const string DOMICOINS_8000 = "alsator.games.domino3d.8000domicoins";
    private static StoreController _instance;
    #endregion

    #region Public Properties
    private StoreController() {}

    public static StoreController Instance
    {
        get
        {
            // Created on first access, and the private constructor keeps other code from making
            // more instances.
            if (_instance == null)
                _instance =
                    new StoreController();
            return _instance;
        }
    }
    #endregion

    #region Public Methods
    public void Init() {
        AppStore.Initialize(new[] { DOMICOINS_500, DOMICOINS_2000, DOMICOINS_8000 });
	}

    bool IsInitialized()
    {
        return AppStore.IsInitialized;
    }

    public void Buy500Coins()
    {
        Buy(DOMICOINS_500);
    }

    public void Buy2000Coins()
    {
        Buy(DOMICOINS_2000);
    }

    public void Buy8000Coins()
    {
        Buy(DOMICOINS_8000);
    }

    void Buy(string productId)
    {
        // Before the store is initialized, a buy request is dropped silently and no callback runs.
        if (IsInitialized())
            AppStore.Purchase(productId, OnPurchase);
    }

    /// <summary>
    /// Only a paid purchase adds its pack's coins.
    /// </summary>
    void OnPurchase(string productId, bool paid)
    {
        // The 2000 pack id yields 2000 coins, and any id other than the 500 and 2000 packs falls
        // through to 8000.
        if (paid)
            CoinManager.Instance.AddCoins(productId == DOMICOINS_500 ? 500 : productId == DOMICOINS_2000 ? 2000 : 8000);
    }
    #endregion
}
