/*
 * Connects the in-game settings menu to ApplicationSettings in both directions. Start wires each
 * toggle's change event to its setter, and OnEnable writes the stored values back into the toggles
 * each time the menu opens. The random-input toggle is faded and locked while auto-random is on,
 * or whenever the user data manager reports that feature unavailable. newDesign chooses whether
 * that fading targets a CanvasGroup on the toggle itself or one found by searching upward from it.
 * The close button reaches the UIController above this object.
 */
using UnityEngine;
using System.Collections.Generic;             //Allows us to use Lists.
using UnityEngine.UI;

public class IngameMenu : MonoBehaviour {

    /// <summary>
    /// When set, CanvasGroup lookups for the RNG toggle search the toggle's parents. The
    /// auto-first-move row is then shown only when a long-backgammon game is present.
    /// </summary>
    public bool newDesign;
    
    #region Ingame menu references
    [SerializeField]
    private UIController uiController;
    [SerializeField]    
    private Toggle soundsToggle;
    [SerializeField]
    private Toggle autoRemoveChipsToggle;
    [SerializeField]
    private Toggle oneTouchMoveToggle;
    [SerializeField]
    private Toggle autoRandomToggle;
    [SerializeField]
    private Toggle rngInputToggle;
    [SerializeField]
    private Toggle autoMoveToggle;
    [SerializeField]
    private Toggle autoFirstMoveToggle;
    [SerializeField]
    private Toggle vibrateToggle;
    [SerializeField]
    private Toggle mandatoryMoveToggle;   
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private RectTransform windowRect;
    [SerializeField]
    private GameObject autoFirstMoveToggleGO;
    [SerializeField]
    private GameObject rngInputOnGO;
    [SerializeField]
    private GameObject rngInputOffGO;        
    #endregion    
        
    [SerializeField]
    private Button compliantButton;
    public Button exitButton;

    public Toggle oldBoard;
    public Toggle newBoard;

    public GameObject oldBoardBg;
    public GameObject newBoardBg;


    /// <summary>
    /// A value of 0 shows the old background and 1 shows the new one; any other value hides both.
    /// </summary>
    public void SetBoardBg(int type)
    {
        oldBoardBg.SetActive(type == 0);
        newBoardBg.SetActive(type == 1);
    }
    
    void Start () {
        // Unity runs the first OnEnable before Start, so the first time the menu opens the toggles
        // are filled before these listeners exist and no setters fire. On later openings, setting
        // isOn fires the listener only if the value actually changes.
        autoFirstMoveToggle.onValueChanged.AddListener(ApplicationSettings.SetAutoFirstMoveOption);
        soundsToggle.onValueChanged.AddListener(ApplicationSettings.SetSoundsOption);

        // When auto-random turns on, the RNG toggle drops to 0.3 alpha and stops taking input;
        // turning it off restores alpha 1 and interaction. This happens only when
        // rngInputAvailable is true, so an unavailable toggle keeps the locked state OnEnable gave
        // it.
        autoRandomToggle.onValueChanged.AddListener((bool isOn) =>
        {
            ApplicationSettings.SetRandomOption(isOn);
            if (SingletonBehaviour<UserDataManager>.Instance.rngInputAvailable)
            {
                if (!newDesign)
                {
                    rngInputToggle.GetComponent<CanvasGroup>().alpha = (isOn) ? 0.3f : 1f;
                }
                else
                {
                    // GetComponentInParent also checks the toggle itself, so in the new layout the
                    // group may be on the toggle or on any container above it.
                    rngInputToggle.GetComponentInParent<CanvasGroup>().alpha = (isOn) ? 0.3f : 1f;
                }

                if (!newDesign)
                {
                    CanvasGroup canvasGroup = rngInputToggle.GetComponent<CanvasGroup>();
                    canvasGroup.alpha = (isOn) ? 0.3f : 1f;
                    canvasGroup.interactable = (isOn) ? false : true;
                }
                else
                {
                    if (rngInputToggle.isOn)
                    {
                        CanvasGroup canvasGroup = rngInputToggle.GetComponentInParent<CanvasGroup>();
                        canvasGroup.alpha = (isOn) ? 0.3f : 1f;
                        canvasGroup.interactable = (isOn) ? false : true;
                    }
                    else
                    {
                        CanvasGroup canvasGroup = rngInputToggle.GetComponentInParent<CanvasGroup>();
                        canvasGroup.alpha = (isOn) ? 0.3f : 1f;
                        canvasGroup.interactable = (isOn) ? false : true;
                    }
                }
            }
        });

        autoRemoveChipsToggle.onValueChanged.AddListener(ApplicationSettings.SetAutoRemoveChipsOption);
        oneTouchMoveToggle.onValueChanged.AddListener(ApplicationSettings.SetOneTouchMoveOption);
        rngInputToggle.onValueChanged.AddListener(ApplicationSettings.SetRngInputOption);
        vibrateToggle.onValueChanged.AddListener(ApplicationSettings.SetVibrateOption);
        mandatoryMoveToggle.onValueChanged.AddListener(ApplicationSettings.SetMandatoryMoveOption);
        
        closeButton.onClick.AddListener(CloseButtonAction);
        autoMoveToggle.onValueChanged.AddListener(ApplicationSettings.SetAutoMoveOption);              
    }

    void OnEnable()
    {
        // The numeric value of boardType picks the background: 0 for the old board and 1 for the
        // new one.
        SetBoardBg((int)uiController.boardType);
        autoFirstMoveToggle.isOn = ApplicationSettings.GetAutoFirstMoveOption();
        soundsToggle.isOn = ApplicationSettings.GetSoundsOption();
        autoRandomToggle.isOn = ApplicationSettings.GetAutoRandomOption();  
        autoRemoveChipsToggle.isOn = ApplicationSettings.GetAutoRemoveChipsOption();
        oneTouchMoveToggle.isOn = ApplicationSettings.GetOneTouchMoveOption();
        rngInputToggle.isOn = ApplicationSettings.GetRngInputOption();        
        autoMoveToggle.isOn = ApplicationSettings.GetAutoMoveOption();
        vibrateToggle.isOn = ApplicationSettings.GetVibrateOption();
        mandatoryMoveToggle.isOn = ApplicationSettings.GetMandatoryMoveOption();

        if (newDesign)
        {
            // The auto-first-move row is active only while a LongBackgammonGameController exists
            // in the scene.
            autoFirstMoveToggleGO.SetActive((FindObjectOfType<LongBackgammon.LongBackgammonGameController>() != null));
        }

        // This applies the auto-random fade only when the RNG toggle is visible and the feature is
        // available. For example, with auto-random on, the toggle gets alpha 0.3 and cannot be
        // used.
        if (rngInputToggle.gameObject.activeInHierarchy && SingletonBehaviour<UserDataManager>.Instance.rngInputAvailable)
        {
            CanvasGroup canvasGroup;

            if (!newDesign)
                canvasGroup = rngInputToggle.GetComponent<CanvasGroup>();
            else
                canvasGroup = rngInputToggle.GetComponentInParent<CanvasGroup>();

            bool isOn = autoRandomToggle.isOn;
            canvasGroup.alpha = (isOn) ? 0.3f : 1f;
            canvasGroup.interactable = (isOn) ? false : true;
        }

        // When the feature is unavailable, the toggle is always greyed and locked, whatever
        // auto-random is set to. The auto-random listener skips this case, so it never undoes the
        // lock.
        if (!SingletonBehaviour<UserDataManager>.Instance.rngInputAvailable)
        {
            CanvasGroup canvasGroup;

            if (!newDesign)
                canvasGroup = rngInputToggle.GetComponent<CanvasGroup>();
            else
                canvasGroup = rngInputToggle.GetComponentInParent<CanvasGroup>();

            canvasGroup.alpha = 0.3f;
            canvasGroup.interactable = false;
        }
    }

    #region Actions

    private void CloseButtonAction()
    {
        // The UIController is found by searching up the hierarchy, not read from the serialized
        // uiController field.
        var uicontroller = GetComponentInParent<UIController>();
        uicontroller.HideIngameMenu();
    }    
    #endregion
}
