/*
 * Runs the help screen. Six topic buttons each hide every topic scroll view and then show their
 * own one, so exactly one topic is visible. Close unloads the help scene and frees unused assets,
 * and the URL button opens the project web page. Every time the panel is enabled, it returns to
 * the Basic topic.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class TTGuiPanelHelp : TTGuiControl
{
    public TTGuiButton itsButtonClose;
    public TTGuiButton itsButtonUrl;

    public TTGuiButton itsButtonBasic;
    public TTGuiButton itsButtonPainting;
    public TTGuiButton itsButtonLayers;
    public TTGuiButton itsButtonAnimation;
    public TTGuiButton itsButtonDecks;
    public TTGuiButton itsButtonMore;

    public GameObject itsScrollviewBasic;
    public GameObject itsScrollviewPainting;
    public GameObject itsScrollviewLayers;
    public GameObject itsScrollviewAnimation;
    public GameObject itsScrollviewDecks;
    public GameObject itsScrollviewMore;


    /// <summary>
    /// Starts itself from Unity's Start, so its button subscriptions happen when the object first
    /// starts.
    /// </summary>
    void Start()
    {
        StartInternal();
    }

    public override void StartInternal()
    {
        base.StartInternal();
        itsButtonClose.EventReleased += HandleButtonCloseReleased;
        itsButtonUrl.EventReleased += HandleButtonUrlReleased;

        itsButtonBasic.EventReleased += HandleButtonBasicReleased;
        itsButtonPainting.EventReleased += HandleButtonPaintingReleased;
        itsButtonLayers.EventReleased += HandleButtonLayersReleased;
        itsButtonAnimation.EventReleased += HandleButtonAnimationReleased;
        itsButtonDecks.EventReleased += HandleButtonDecksReleased;
        itsButtonMore.EventReleased += HandleButtonMoreReleased;
    }

    private void HandleButtonCloseReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The scene unload is asynchronous. Unused assets are then released through Resources.
        SceneManager.UnloadSceneAsync("TagToolHelp");


        Resources.UnloadUnusedAssets();
    }

    private void HandleButtonUrlReleased(TTGuiButton theButton, PointerEventData theData)
    {
        UnityEngine.Application.OpenURL("http://www.project-home.example");
    }

    private void HandleButtonBasicReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsScrollviewBasic.gameObject.SetActive(true);
    }

    private void HandleButtonPaintingReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsScrollviewPainting.gameObject.SetActive(true);
    }

    private void HandleButtonLayersReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsScrollviewLayers.gameObject.SetActive(true);
    }

    private void HandleButtonAnimationReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsScrollviewAnimation.gameObject.SetActive(true);
    }

    private void HandleButtonDecksReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsScrollviewDecks.gameObject.SetActive(true);
    }

    private void HandleButtonMoreReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsScrollviewMore.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides all six topic views. Each topic handler calls this before showing its own view.
    /// </summary>
    private void CloseAll()
    {
        itsScrollviewBasic.gameObject.SetActive(false);
        itsScrollviewPainting.gameObject.SetActive(false);
        itsScrollviewLayers.gameObject.SetActive(false);
        itsScrollviewAnimation.gameObject.SetActive(false);
        itsScrollviewDecks.gameObject.SetActive(false);
        itsScrollviewMore.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each enable toggles the Basic button on and shows its topic. The handler ignores its
    /// arguments, so passing nulls works.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        
        itsButtonBasic.SetToggled(true);
        HandleButtonBasicReleased(null, null);
    }
}
