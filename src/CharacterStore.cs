/*
 * Runs a character shop menu. On enable it hides the game stage, finds where the active character
 * sits in the character list, shows that character's model, labels and coin balance, and hides the
 * bottom ad; on disable it shows the stage again and restores the ad. Next and previous step a
 * wrapping index through the list and restage the model. Buying either selects an unlocked
 * character, spends stored coins to unlock a locked one, or pulses the add-coins buttons when
 * coins are short.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterStore : MonoBehaviour {
  public GameObject _playerStage;
  private int activeCharacterIndex = 0;

  private CharactersProvider.CharacterInfo[] _charactersInfos = null;

  public Text[] _charNameTitle;
  public Text[] _charPrice;
  public Text[] _buttonTitle;
  public Text[] _walletCount;
  public Button[] _buttonAddCoins;
  bool addFlashing = false;
  /// <summary>
  /// Remaining pulse phase in radians, counting down at 3π per second, so the 6π set on a failed
  /// purchase lasts two seconds and gives three pulses.
  /// </summary>
  float flashingLeft = 0;

  public GameObject GameStage = null;

  public InAppShop inappShop = null;

  public void UpdateCoins() {
    UpdateWallet();
  }

  public void Awake() {
    _charactersInfos = CharactersProvider.Characters();
  }


  public void OnBack() {
    MenuNavigation.instance().PopMenu();
  }

  void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      OnBack();
      return;
    }

    // At rest the value is 0, so each frame it dips below zero, clamps back to 0, resets the
    // button colour to white and leaves the scale at 1.
    if (flashingLeft >=0) {
      flashingLeft -= Time.deltaTime * Mathf.PI * 3.0f;
      if (flashingLeft <=0) {
        flashingLeft = 0;
        foreach (var b in _buttonAddCoins) b.image.color = Color.white;
      }
      // Shifting by π/2 makes phase 0 give no growth and phase π give the peak, so the scale
      // swings between 1.0 and 1.1.
      float pulse = (Mathf.Sin(flashingLeft - Mathf.PI * 0.5f) * 0.5f + 0.5f) * 0.1f;
      foreach (var b in _buttonAddCoins) b.transform.localScale = new Vector3(1.0f + pulse, 1.0f + pulse, 1.0f + pulse);
    }
  }

  void OnDisable() {
    if (GameStage != null) {
      GameStage.SetActive(true);
    }

    var gameManagerObj = GameObject.FindGameObjectWithTag(Tags.GAME_CONTROLLER);
    gameManagerObj.GetComponent<GameManager>().GetBackBottomAd();
  }

  void OnEnable() {
    var foundChar = CharactersProvider.ActiveCharacterInfo();

    if (_charactersInfos == null) {
      _charactersInfos = CharactersProvider.Characters();
    }

    // Counts the entries before the first one whose uniqueId matches the active character.
    activeCharacterIndex = 0;
    foreach(var info in _charactersInfos){
      if (info.uniqueId.Equals(foundChar.uniqueId)) break;
      activeCharacterIndex++;
    }

    if (GameStage != null) {
      GameStage.SetActive(false);
    }

    setCharacterToStage(foundChar);
    UpdateWallet();

    GameManager.Instance().HideBottomAd();
  }

  void UpdateWallet() {
    var coins = PlayerPrefs.GetInt("Coins", 0).ToString();
    foreach(var wc in _walletCount)
      wc.text = coins;
  }

  void setCharacterToStage(CharactersProvider.CharacterInfo info) {
    bool isUnlocked = CharactersProvider.IsCharacterUnlocked(info);
    string strPrice = isUnlocked ? "UNLOCKED" : info.coinsPrice.ToString();

    foreach(var nt in _charNameTitle)
      nt.text = info.displayName;
    foreach(var cp in _charPrice)
      cp.text = strPrice;
    foreach(var bt in _buttonTitle)
      bt.text = isUnlocked ? "SELECT" :  "UNLOCK";
    

    var newPrefab = Resources.Load<GameObject>(info.prefabName);
    newPrefab = GameObject.Instantiate(newPrefab);
    newPrefab.GetComponent<HeroController>().enabled = false;

    // Destroy takes effect at the end of the frame, so childCount stays fixed while this loop
    // walks the children by index.
    for (int i = 0; i < _playerStage.transform.childCount; i++) {
      var child = _playerStage.transform.GetChild(i);
      GameObject.Destroy(child.gameObject);
    }

    newPrefab.transform.parent = _playerStage.transform;
    newPrefab.transform.localPosition = Vector3.zero ;
    newPrefab.transform.localRotation = Quaternion.identity;
    newPrefab.transform.localScale = Vector3.one;
  }

  public void OnAddCoins() {
    inappShop.OnBuy25Coins();
  }

  public void OnBuyCharacter() {
    var currentCharInfo = _charactersInfos[activeCharacterIndex];
    if (CharactersProvider.IsCharacterUnlocked(currentCharInfo)) {
      CharactersProvider.MakeActiveCharacter(currentCharInfo);
      MenuNavigation.instance().PopMenu();
    
    } else {
      int coins = PlayerPrefs.GetInt("Coins", 0);
      
      // The coins are deducted and saved before the character is unlocked and restaged.
      if (PlayerPrefs.GetInt("Coins", 0) >= currentCharInfo.coinsPrice) {
        coins -= currentCharInfo.coinsPrice;
        PlayerPrefs.SetInt("Coins", coins);
        PlayerPrefs.Save();

        UpdateWallet();

        CharactersProvider.UnlockCharacter(currentCharInfo);
        setCharacterToStage(currentCharInfo);
      } else {
        foreach (var b in _buttonAddCoins) b.image.color = Color.green;
        flashingLeft = Mathf.PI * 6;
      }
    }
  }

   public void OnNextCharacter() {
    activeCharacterIndex ++;
    activeCharacterIndex = activeCharacterIndex % _charactersInfos.Length;
    var currentCharInfo = _charactersInfos[activeCharacterIndex];

    setCharacterToStage(currentCharInfo);
  }

  public void OnPrevCharacter() {
    activeCharacterIndex --;
    // Adding the length before the modulo keeps the index non-negative: with 5 characters, index 0
    // steps back to (-1 + 5) % 5 = 4.
    activeCharacterIndex = (activeCharacterIndex + _charactersInfos.Length) % _charactersInfos.Length;
    var currentCharInfo = _charactersInfos[activeCharacterIndex];

    setCharacterToStage(currentCharInfo);
  }

  
}
