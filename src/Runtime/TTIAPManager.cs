using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class TTIAPManager : KGFObject,IStoreListener
{

	static string itsProductID_TagtoolPro = "pro_version";
	public bool itsPurchasedPro = false;

	private TTFileIO itsFileIO;

	// MonoBehaviour Methods
	protected override void KGFAwake()
	{
		base.KGFAwake();
	}

	private void HandleEventFinishReadingAllData()
	{
		bool theIsPro = (bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eIsPro);
		if (theIsPro) { SetPurchasedPro(true); }
	}

	void Start()
	{
		itsFileIO = KGFAccessor.GetObject<TTFileIO>();
		itsFileIO.EventFinishedReadingAllData += HandleEventFinishReadingAllData;

		itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
		itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
		UnityPurchasing.Initialize(this, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct(itsProductID_TagtoolPro, ProductType.NonConsumable));

		if (itsPurchasedPro)
		{
			Invoke("SetPurchasedProTrue", 1f);
		}

	}
		
	public bool GetPurchasedPro()
    {
		return TTGlobals.GetSetting(TTSetting.PurchasedPro, 0);
    }

    public void SetPurchasedPro(bool thePurchased)
    {
		TTGlobals.SetSetting(TTSetting.PurchasedPro, thePurchased);
		TTGlobals.SetSetting(TTSetting.IsPro, thePurchased);
    }
    private void SetPurchasedProTrue()
    {
       SetPurchasedPro(true);
    }

    private TTGuiSpriteManager itsSpriteManager;
	private TTGuiMenuManager itsMenuManager;

	private IStoreController itsStoreController;
	private IExtensionProvider itsExtensionProvider;
	private IAppleExtensions itsAppleExtensions;
	private CrossPlatformValidator itsValidator;

	public Action EventChangedProVersion;																									


	#region IStorelistener
	public void OnInitialized(IStoreController theController, IExtensionProvider theExtensionProvider)
	{

		itsStoreController = theController;
		itsExtensionProvider = theExtensionProvider;
		itsAppleExtensions = itsExtensionProvider.GetExtension<IAppleExtensions>();
		itsAppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

		#if UNITY_IOS
		Dictionary<string, string> introductory_info_dict = itsAppleExtensions.GetIntroductoryPriceDictionary ();
		#endif
		foreach (Product item in itsStoreController.products.all)
		{
            if (item.availableToPurchase)
            {
                #if UNITY_IOS
                if (introductory_info_dict.ContainsKey(item.definition.storeSpecificId))
                {
                    Debug.Log (string.Join (" - ",
					    new []
					    {
						    introductory_info_dict[item.definition.storeSpecificId]
					    }));
                }
                #endif
            }
		}
	}

    private void HandleRestoreTransactions(bool theRestore)
    {
        if (theRestore)
        {
			itsMenuManager.OpenMenuYesNo(true, "IAP_RestorationSuccesful", null, HandleEventMenuYesNo_No);
		}
        else
        {
			itsMenuManager.OpenMenuYesNo(true, "IAP_RestorationFailed", null, HandleEventMenuYesNo_No);
		}
    }

    public void OnInitializeFailed(InitializationFailureReason theError){
		
		switch (theError)
		{
			case InitializationFailureReason.AppNotKnown:
				KGFDebug.LogError("Is your App correctly uploaded on the relevant publisher console?", "TTIAPManager");
				break;
			case InitializationFailureReason.PurchasingUnavailable:
				TTGuiMessage theMessageActivateIAP = new TTGuiMessage();
				theMessageActivateIAP.itsMessage = "MSG_ActivateIAP";
				theMessageActivateIAP.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
				theMessageActivateIAP.itsEventYes += HandleEventYes;
				TTGuiMessageSystem.AddMessageStatic(theMessageActivateIAP);
				KGFDebug.LogWarning("Billing disabled!", "TTIAPManager");
				break;
			case InitializationFailureReason.NoProductsAvailable:
				KGFDebug.LogError("No products available for purchase!", "TTIAPManager");
				break;
		}
	}
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Debug.Log("ProcessPurchase: " + e.purchasedProduct.hasReceipt);
		if (String.Equals(e.purchasedProduct.definition.id, itsProductID_TagtoolPro, StringComparison.Ordinal))
		{
			if(!GetPurchasedPro())
			{
				SetPurchasedPro(true);
				TTGlobals.SetSetting(TTSetting.IsPro, true);
				itsMenuManager.OpenMenuYesNo(true, "IAP_PurchaseSuccessful",null, HandleEventMenuYesNo_No);
			}
            else
            {
				KGFDebug.LogError("You should not be able to purchase your product again. Something went wrong here!", "TTIAPManager");
				itsMenuManager.CloseAll();
			}
		}
		return PurchaseProcessingResult.Complete;
	}
	private void HandleEventMenuYesNo_No()
	{
		itsMenuManager.CloseAll();
	}
	public void OnPurchaseFailed(Product i, PurchaseFailureReason p){
		switch (p)
		{
			case PurchaseFailureReason.DuplicateTransaction:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_DuplicateTransaction",null, HandleEventMenuYesNo_No);
				break;
			case PurchaseFailureReason.ExistingPurchasePending:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_PurchasePending",null, HandleEventMenuYesNo_No);
				break;
			case PurchaseFailureReason.PaymentDeclined:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_PurchaseDeclined",null, HandleEventMenuYesNo_No);
				break;
			case PurchaseFailureReason.ProductUnavailable:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_ProductUnavailable",null, HandleEventMenuYesNo_No);
				break;
			case PurchaseFailureReason.PurchasingUnavailable:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_PurchasingUnavailable",null, HandleEventMenuYesNo_No);
				break;
			case PurchaseFailureReason.SignatureInvalid:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_SignatureInvalid",null, HandleEventMenuYesNo_No);
				break;
			case PurchaseFailureReason.Unknown:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_UnknownError",null, HandleEventMenuYesNo_No);
				break;
			case PurchaseFailureReason.UserCancelled:
					itsMenuManager.OpenMenuYesNo(true, "IAP_Error_UserCancelledTransaction",null, HandleEventMenuYesNo_No);
				break;
		}

	}


	public void OnInitializeFailed(InitializationFailureReason error, string message){



	}

	
    private void HandleEventYes()
    {

    }

    public void Purchase(){
		itsMenuManager.OpenMenuWait(true);
		itsStoreController.InitiatePurchase(itsProductID_TagtoolPro);
	}

	public void Restore(){
		itsMenuManager.OpenMenuWait(true);
		itsAppleExtensions.RestoreTransactions(HandleRestoreTransactions);
	}

	private void OnTransactionsRestored(bool success){
        if (success)
        {
			itsMenuManager.OpenMenuYesNo(true, "IAP_RestorationSuccesful",null, HandleEventMenuYesNo_No);
		}
        else
        {
			itsMenuManager.OpenMenuYesNo(true, "IAP_RestorationFailed",null, HandleEventMenuYesNo_No);
		}
	}

	private void OnDeferred(Product item){
		KGFDebug.LogInfo("Purchase deferred: " + item.definition.id);
	}

	private bool ValidateReceipt(string theReceipt){

		return false;
	}
        #endregion
    }
