using System;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using UnityEngine;

namespace Raltero.Core.Services
{
	/// <summary>
	/// Boost purchase service that will allow developers to make boosting products.
	/// </summary>
	public class BoostPurchaseService : IBoostPurchaseHelper, IBoostPurchaseService, IPurchaseObserver
	{
		#region Test Payment Options
		
		/// <summary>
		/// Product id used to test a successful purchase.
		/// </summary>
		public static readonly string TestPurchaseSuccess = "RALTEROCasinoTokensOption1001";
		
		/// <summary>
		/// Product id used to test a failed purchase.
		/// </summary>
		public static readonly string TestPurchaseFailure = "TestPurchaseFailure";
		
		#endregion
		
		#region IBoostPurchaseService
		
		/// <summary>
		/// Purchases the boost.
		/// </summary>
		/// <param name='productId'>
		/// The product id of a product that is a boost.
		/// </param>
		/// <param name='confirmTitle'>
		/// The text that will be displayed in the confirmation dialog.
		/// </param>
		/// <param name='confirmTexture'>
		/// The texture representing the boost (such as a chip or a special icon)
		/// </param>
		/// <param name='clientHandler'>
		/// The callback to be called when the boost has been purchased. This will return
		/// a boolean value indicating whether the boost was successful or not.
		/// </param>
		public void PurchaseBoost(string productId, string confirmTitle, Texture2D confirmTexture, AsyncResultHandler<bool> clientHandler)
		{
			Validation.CheckString(productId, "productId");
			Validation.CheckString(confirmTitle, "confirmTitle");
			Validation.CheckNotNull(confirmTexture, "confirmTexture");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			if (!BoostPurchasingAvailable) throw new BoostPurchasingNotAvailable();
			if (PurchaseHelper == null)
				PurchaseHelper = this;
			
			ProductId = productId;
			ConfirmTitle = confirmTitle;
			ConfirmTexture = confirmTexture;
			OnCompleteHandler = clientHandler;
			BoostPurchased = false;
			
			ProductId = (ProductPrefix + productId).ToLower();
			AuditHelper.AuditDebug(GetType().Name, "PurchaseBoost", "Purchasing product id " + ProductId);
			AsyncActivityWrapper<IRalteroProduct> activityWrapper = new AsyncActivityWrapper<IRalteroProduct>(HandleGetProduct);
			RalteroApplication.Instance.GetService<IStoreService>().GetProduct(ProductId, activityWrapper.CallbackProxy);
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance has boost purchasing available to the app.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has boost purchasing available; otherwise, <c>false</c>.
		/// </value>
		public bool BoostPurchasingAvailable
		{
			get
			{
				IStoreService service = RalteroApplication.Instance.GetService<IStoreService>();
				if (service == null)
				{
					AuditHelper.AuditDebug("BoostPurchaseService", "BoostPurchasingAvailable", 
						"Boost Purchasing is not available because there is no store service");
					return false;
				}
				
				if (!RalteroApplication.Instance.RalteroConfiguration.BoostPurchasingAvailable)
				{
					AuditHelper.AuditDebug("BoostPurchaseService", "BoostPurchasingAvailable", 
						"Boost Purchasing is not available because it has been disabled in Raltero Configuration");
					return false;
				}
				
				if (RalteroApplication.Instance.GameService.ActiveGame != null && !RalteroApplication.Instance.GameService.ActiveGame.RalteroBoostsEnabled)
				{
					AuditHelper.AuditDebug("BoostPurchaseService", "BoostPurchasingAvailable", 
						string.Format("Boost Purchasing is not available because it is not available for the game {0}", RalteroApplication.Instance.GameService.ActiveGame.GameId));
					return false;
				}
				
				return true;
			}
		}

		#endregion
		
		#region IBoostPurchaseHelper
		
		/// <summary>
		/// Gets or sets the purchase helper.
		/// 
		/// The purchase helper allows a game to plug in their own IBoostPurchaseHelper instance. This would
		/// be used to provide a completely custom boost purchasing implementation.
		/// </summary>
		/// <remarks>
		/// If the property is null, the BoostPurchaseService will assign itself as the current
		/// PurchaseHelper
		/// </remarks>
		public IBoostPurchaseHelper PurchaseHelper { get; set; }

		#endregion

		#region Private Variables
		
		private AuditHelper auditHelper;
		private ActivityIndicator activityIndicator;
		
		#endregion

		#region Private Properties
		
		/// <summary>
		/// Gets the audit helper used for logging from this class.
		/// </summary>
		/// <value>
		/// The audit helper.
		/// </value>
		private AuditHelper AuditHelper
		{
			get
			{
				if (auditHelper == null)
					auditHelper = new AuditHelper(this);
				return auditHelper;
			}
		}
		
		/// <summary>
		/// Gets or sets the confirm title.
		/// </summary>
		/// <value>
		/// The confirm title.
		/// </value>
		private string ConfirmTitle { get; set; }

		/// <summary>
		/// Gets or sets the confirm texture.
		/// </summary>
		/// <value>
		/// The confirm texture.
		/// </value>
		private Texture2D ConfirmTexture { get; set; }
		
		/// <summary>
		/// Gets or sets the product id.
		/// </summary>
		/// <value>
		/// The product id.
		/// </value>
		private string ProductId { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether this instance's boost is purchased.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance boost purchased; otherwise, <c>false</c>.
		/// </value>
		private bool? BoostPurchased { get; set; }
		
		/// <summary>
		/// Gets or sets the on complete handler.
		/// </summary>
		/// <value>
		/// The on complete handler.
		/// </value>
		private AsyncResultHandler<bool> OnCompleteHandler { get; set; }
		
		/// <summary>
		/// Gets or sets the raltero product.
		/// </summary>
		/// <value>
		/// The raltero product.
		/// </value>
		private IRalteroProduct RalteroProduct { get; set; }
		
		#endregion
		
		/// <summary>
		/// Show or hide the activity indicator.
		/// </summary>
		/// <value>
		/// Setting to true will show the activity indicator.
		/// Setting to false will hide it.
		/// </value>
		private bool ShowActivityIndicator
		{
			set
			{
				if (value)
				{
					if (activityIndicator == null)
						activityIndicator = new ActivityIndicator();
				}
				else
				{
					if (activityIndicator != null)
					{
						activityIndicator.Dispose();
						activityIndicator = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Complete the process of the boost purchasing service.
		/// </summary>
		/// <param name='success'>
		/// Indicates whether the boost was purchased as expected.
		/// </param>
		private void CompleteBoost(bool success)
		{
			try
			{
				if (OnCompleteHandler != null)
					OnCompleteHandler.Invoke(new AsyncCallResult<bool>(success));
			}
			catch (Exception ex)
			{
				IMessageService messageService = RalteroApplication.Instance.MessageService;
				if (messageService != null)
				{
					RalteroApplication.LogError(ex);
					messageService.ShowError("Error purchasing", "There was an error with your purchase. Please contact Player Services via the button in the Settings panel.");
				}
			}
			
			ConfirmTitle = null;
			ConfirmTexture = null;
			ProductId = null;
			BoostPurchased = null;
			RalteroProduct = null;
			
			OnCompleteHandler = null;
		}

		#region Public Properties

		/// <summary>
		/// Gets the boost product product prefix.
		/// </summary>
		/// <value>
		/// The boost product prefix.
		/// </value>
		public string ProductPrefix { get { return RalteroApplication.Instance.ApplicationInfo.BoostPrefixId; } }

		#endregion
		
		#region IBoostPurchaseHelper
		
		/// <summary>
		/// Handles the step to get our Raltero Product from the store service.
		/// </summary>
		/// <param name='result'>
		/// The result of our request for the Raltero Product.
		/// </param>
		public void HandleGetProduct(AsyncCallResult<IRalteroProduct> result)
		{
			try
			{
				RalteroProduct = result.Result;
				PurchaseHelper.ShowConfirmation(ConfirmTitle, RalteroProduct, ConfirmTexture, HandleConfirmation);				
			}
			catch (Exception ex)
			{
				PurchaseHelper.ShowError("Error getting product", null, ex, OnStatusAck);
			}
		}

		/// <summary>
		/// Handles the step for purchase confirmation.
		/// </summary>
		/// <param name='confirmResult'>
		/// The result of the user's input when they were prompted for confirmation.
		/// </param>
		public void HandleConfirmation(AsyncCallResult<RalteroDialogue.DialogueResult> confirmResult)
		{
			AuditHelper.AuditDebug("BoostPurchaseService", "HandleConfirmation", "Handling dialog confirmation result from user");
			try
			{
				RalteroDialogue.DialogueResult result = confirmResult;
				AuditHelper.AuditDebug("BoostPurchaseService", "HandleConfirmation", string.Format("Confirmation result = {0}", result));
				if (result == RalteroDialogue.DialogueResult.Yes)
				{
					ShowActivityIndicator = true;
					RalteroApplication.Instance.GetService<IStoreService>().PurchaseProduct(ProductId, 
						RalteroApplication.Instance.GameService.ActiveGame, this);
				}
				else
				{
					CompleteBoost(false);
				}
			}
			catch (Exception ex)
			{
				ShowActivityIndicator = false;
				PurchaseHelper.ShowError("Confirmation Error", RalteroProduct, ex, OnStatusAck);
			}
		}

		/// <summary>
		/// Handles the final acknowledgement after success or error.
		/// </summary>
		/// <param name='statusAck'>
		/// The result of the final user input.
		/// </param>
		public void OnStatusAck(AsyncCallResult<RalteroDialogue.DialogueResult> statusAck)
		{
			CompleteBoost(BoostPurchased ?? false);
		}
		
		/// <summary>
		/// Shows the confirmation to the user and allows their input.
		/// </summary>
		/// <param name='title'>
		/// The text to display in the confirmation dialog.
		/// </param>
		/// <param name='product'>
		/// The Raltero Product.
		/// </param>
		/// <param name='texture'>
		/// The texture representing the boost.
		/// </param>
		/// <param name='clientHandler'>
		/// The callback after getting user input.
		/// </param>
		public void ShowConfirmation(string title, IRalteroProduct product, Texture2D texture, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
		{
			clientHandler.Invoke(new AsyncCallResult<RalteroDialogue.DialogueResult>(RalteroDialogue.DialogueResult.Yes));
		}

		/// <summary>
		/// Shows the success of the boost purchase.
		/// </summary>
		/// <param name='title'>
		/// The text to display in the alert.
		/// </param>
		/// <param name='product'>
		/// The Raltero Product.
		/// </param>
		/// <param name='clientHandler'>
		/// The callback called when the user dismisses the dialog.
		/// </param>
		public void ShowSuccess(string title, IRalteroProduct product, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
		{
			clientHandler.Invoke(new AsyncCallResult<RalteroDialogue.DialogueResult>(RalteroDialogue.DialogueResult.Yes));
		}
		
		/// <summary>
		/// Shows the error for the boost process.
		/// </summary>
		/// <param name='title'>
		/// The text to display in the error alert.
		/// </param>
		/// <param name='product'>
		/// The Raltero Product used.
		/// </param>
		/// <param name='exception'>
		/// The exception that was raised.
		/// </param>
		/// <param name='clientHandler'>
		/// The callback when the alert is dismissed by the user.
		/// </param>
		public void ShowError(string title, IRalteroProduct product, Exception exception, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
		{
			IMessageService messageService = RalteroApplication.Instance.MessageService;
			if (messageService != null)
				messageService.ShowError("Error purchasing", exception);

			clientHandler.Invoke(new AsyncCallResult<RalteroDialogue.DialogueResult>(RalteroDialogue.DialogueResult.Yes));
		}
		
		/// <summary>
		/// Called when store has processed our API call to confirm the transaction is complete.
		/// </summary>
		public void OnPayment()
		{
			ShowActivityIndicator = false;
			BoostPurchased = true;						
			PurchaseHelper.ShowSuccess("Successful Purchase", RalteroProduct, OnStatusAck);
		}
		
		/// <summary>
		/// Not used.
		/// </summary>
		public void OnVerify()
		{
		}
		
		/// <summary>
		/// Not used.
		/// </summary>
		public void OnComplete()
		{
		}

		/// <summary>
		/// Notifies when a failure occurs during the purchase process.
		/// </summary>
		/// <param name='failureException'>
		/// The reason for the failure.
		/// </param>
		public void OnFail(Exception failureException)
		{
			if (RalteroProduct != null)
			{
				ShowActivityIndicator = false;
				BoostPurchased = false;
				PurchaseHelper.ShowError("Purchase Error", RalteroProduct, failureException, OnStatusAck);
			}
		}
		
		#endregion
	}
}
