using UnityEngine;

/// <summary>
/// Lazily created singleton; the constructor is private, so use Instance.
/// </summary>
public class StoreController 
{
    #region Private Properties

    /// <summary>
    /// Store product identifiers for the three coin packs.
    /// </summary>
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
            if (_instance == null)
                _instance =
                    new StoreController();
            return _instance;
        }
    }
    #endregion

    #region Public Methods
    public void Init() {

	}

    bool IsInitialized()
    {
        return false;
    }

    public void Buy500Coins()
    {

    }

    public void Buy2000Coins()
    {

    }

    public void Buy8000Coins()
    {

    }
    #endregion
}
