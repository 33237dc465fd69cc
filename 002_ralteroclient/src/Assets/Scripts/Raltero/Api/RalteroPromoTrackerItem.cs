using System;
using System.Collections.Generic;

namespace Raltero.Api
{
	/// <summary>
    /// A class to represent a promo tracker item from RALTERO.
    /// A promo item is typically shown in an achievement bar on the lobby view
    /// </summary>
   public class RalteroPromoTrackerItem
	{
		private const string ActiveKey = @"active";
		private const string AcheivementKey = @"achievement";
		private const string PrizeTypeKey = @"prize_type";
		private const string ExpirationDateKey = @"expiration";
		private const string StartDateKey = @"start_date";
		private const string PrizeAmountKey = @"prize_amount";
		private const string DisplayOrderKey = @"display_order";
		private const string ProgressKey = @"progress";
		private const string NameKey = @"name";
		private const string DescriptionKey = @"description";
		private const string ImageUrlKey = @"image_url";
		private const string PromoTypeKey = @"promo_type";
		private const string TemplateKey = @"template";
		private const string AwardDateKey = @"award_date";
		private const string GameKeywordKey = @"game_keyword";


		private const string StaticPromoValue = @"static";

        /// <summary>
        /// The RALTERO website account promo prize type
        /// </summary>
        public enum PromoPrizeType
		{
            /// <summary>
            /// An Oodles based prize (normally a token prize)
            /// </summary>
			Oodles,

            /// <summary>
            /// Miscellaneous prize (most likely a virtual item prize)
            /// </summary>
			Other
		};

		/// <summary>
        /// Constructs an promo item with the given data
        /// </summary>
        /// <param name="promoItemData">the promo item data</param>
		public RalteroPromoTrackerItem(Dictionary<string, object> promoItemData)
		{
			Raltero.Utils.Validation.CheckNotNull(promoItemData, "promoItemData");
			PromoItemData = promoItemData;
		}

		private Dictionary<string, object>  PromoItemData { get; set; }
		
		private T GetValue<T>(string key, T defaultValue)
		{
			T value = defaultValue;
            if (PromoItemData.ContainsKey(key))
            {
                value = (T) PromoItemData[key];
            }
            return  value;
		}
		
		private DateTime? GetDateTime(string key, DateTime? defaultValue)
		{
			var date = GetValue(key, default(string));

			DateTime? dateTime = null;
               

			DateTime tempDate;
			
			if ((date != null) && DateTime.TryParse(date, out tempDate))
			{
			   dateTime = (DateTime?) tempDate;
			}

			return dateTime;
		}
		
		/// <summary>
        /// Gets the name of the promo item
        /// </summary>
        public string Name {get { return GetValue(NameKey, default(string)); }}

		/// <summary>
        /// Gets the description of the promo item
        /// </summary>
        public string Description {get { return GetValue(DescriptionKey, string.Empty); }}

		/// <summary>
        /// Gets the URL of the image to show for this promo item
        /// </summary>
        public string ImageUrl {get { return GetValue(ImageUrlKey, default(string));} }

		/// <summary>
        /// Gets whether this promo item is currently active
        /// </summary>
        public bool IsActive {get { return GetValue(ActiveKey, false); } }

		/// <summary>
        /// Gets the required achievement for this promo.
        /// </summary>
        public int Achievement { get { return (int) GetValue(AcheivementKey, 0L); } }

		/// <summary>
        /// Gets the promo prize type - this is normally Oodles or Other 
        /// </summary>
        public PromoPrizeType PrizeType { get
		{
			var type = GetValue(PrizeTypeKey, @"Other");
			return (PromoPrizeType) Enum.Parse(typeof(PromoPrizeType), type, true /*ignorecase*/);
		} }

		/// <summary>
        /// Gets the expiration date of the promo (or null if no expiration)
        /// </summary>
        public DateTime? ExpirationDate{ get { return GetDateTime(ExpirationDateKey, null); } }

		/// <summary>
        /// Gets the start date of the promo (or null if no start date)
        /// </summary>
        public DateTime? StartDate{ get { return GetDateTime(StartDateKey, null); } }

		/// <summary>
        /// Gets the award date of this promo (or null if not available)
        /// </summary>
        public DateTime? AwardDate{ get { return GetDateTime(AwardDateKey, null); } }

		/// <summary>
        /// Gets the amount of the prize
        /// </summary>
        public int PrizeAmount {	get { return (int) GetValue(PrizeAmountKey, 0L); }}

		/// <summary>
        /// Gets the display order of this promo
        ///
        /// Note: Promos with lower display order should typically be shown on the right-hand side of lists to indicate these
        ///       promos are showing in closest proximity to awarding or expiration.
        /// </summary>
        public int DisplayOrder { get { return (int) GetValue(DisplayOrderKey, 0L); } }

		/// <summary>
        /// Gets the progress of this promo item
        /// </summary>
        public int Progress { get { return (int) GetValue(ProgressKey, 0L); } }

		/// <summary>
        /// Gets the template url for this promo item (if any)
        /// </summary>
        public string Template { get { return GetValue(TemplateKey, default(string)); } }

		/// <summary>
        /// Gets the game keyword associated with this promo item
        /// </summary>
        public string GameKeyword { get { return GetValue(GameKeywordKey, default(string)); } }

		/// <summary>
        /// Gets whether this promo is currently complete
        /// </summary>
        public bool IsComplete { get { return !IsStatic && (Progress == Achievement); } }

		/// <summary>
        /// Gets the type of the promo
        /// </summary>
        public string PromoType { get { return GetValue(PromoTypeKey, string.Empty); } }

		/// <summary>
        /// Gets whether this promo is static
        /// </summary>
        public bool IsStatic { get { return ( PromoType == StaticPromoValue ); } }
	}
}
