/*
 * A page where a bidder fills in the personal, address, identification, payment and preference
 * details needed for approval on one auction. The constructor creates every input control with its
 * label, placeholder, keyboard and return-key type, and fills the fixed choice dictionaries. It
 * stores the auction ID, adds a Menu toolbar item, and then calls buildUI as the last step.
 * LoadData and LoadLocations each send a GET to the common API and turn the JSON reply into a
 * model, or null on failure. Beside the controls sits a set of plain string, int and DateTime
 * fields; of these, only birthdate gets a value in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
	public partial class GetApprovedPage : ContentPageExtendedView
	{
		/// <summary>
		/// Set once from the constructor argument. LoadData does not read this field; it takes the
		/// ID as its own parameter.
		/// </summary>
		private int _auctionID;
		private GetApprovedObject getApprovedData;

		/// <summary>
		/// Text values whose names match the entries further down. None of them is assigned in the
		/// constructor, so each starts as null.
		/// </summary>
		private String salutation, firstName, middleName, lastName, suffix, companyName, taxNum, cellPhone, workPhone, homePhone, fax, bCareOf, baddress, bcity, bpostal, bprovince;
		private String sCareOf, saddress, scity, spostal, sprovince, idNumber, idProvince, bankName, bankAccount, contactPerson, contactPhone, contactFax, reference, referralRep, spendingLimit;
		private String picTailTag, settlingAgentName, settlingAgentPhone, settlingAgent, birthPlace;
		/// <summary>
		/// The constructor sets this to DateTime.Now, so until something changes it, it holds the
		/// current local date and time of day, not a real birth date.
		/// </summary>
		private DateTime birthdate;

		private int shippingAddressType;
		/// <summary>
		/// Integer positions named after the country, province and ID pickers. They are not
		/// assigned in the constructor, so each starts at 0 by default.
		/// </summary>
		private int bcountryIndex, bprovinceIndex, scountryIndex, sprovinceIndex, idTypeIndex, idCountryIndex, idProvinceIndex;
		private int prefereredPaymentIndex;

		private String membershipId, gunClubName;
		private int shooterIndex, collectorIndex;

		private String fflPal;
		/// <summary>
		/// Never assigned in the constructor, so it stays default(DateTime). This is separate from
		/// the expiry picker, which is set to DateTime.Now.
		/// </summary>
		private DateTime fflPalExpiryDate;

		private int shippingPrefIndex;

		private String howHeard;

		private Button submitButton;
		private LabelPicker salutationPicker;
		/// <summary>
		/// Maps the text shown in the picker to the value behind it. The empty key maps to null, so
		/// a blank choice can stand for no salutation.
		/// </summary>
		private Dictionary<string, string> salutationList;

		private LabelEntry fNameEntry, mNameEntry, lNameEntry;
		private LabelPicker suffixPicker;
		private Dictionary<string, string> suffixList;

		private LabelEntry companyNameEntry, taxNumberEntry;

		private LabelEntry bCareOfEntry;
		private LabelPicker billingCountryPicker;
		private LabelEntry addressEntry, cityEntry;
		private LabelPicker billingProvincePicker;
		private LabelEntry provinceEntry, postalEntry;

		private Switch sameShippingAddressSwitch;

		private LabelPicker addressTypePicker;
		/// <summary>
		/// Shown names map to the numbers 0 and 1 for the two address kinds.
		/// </summary>
		private Dictionary<string, int> addressTypeList;

		private LabelEntry sCareOfEntry;

		private Label shippingAddressLabel;
		private LabelPicker shippingCountryPicker;
		private LabelEntry addressSEntry, citySEntry;
		private LabelEntry provinceSEntry;
		private LabelPicker shippingProvincePicker;
		private LabelEntry postalSEntry;

		private LabelEntry cellPhoneEntry, homePhoneEntry, workPhoneEntry, faxEntry;

		private LabelPicker idTypePicker;
		/// <summary>
		/// ID type codes start at 1, not 0. A lookup must therefore use the dictionary value, not
		/// the picker position.
		/// </summary>
		private Dictionary<string, int> idTypeList;
		private LabelEntry idNumberEntry;
		private LabelPicker idCountryPicker;
		private LabelEntry idProvinceEntry;
		private LabelPicker idProvincePicker;

		private LabelDatePicker birthdateDatePicker;

		private LabelEntry birthPlaceEntry;

		private LabelEntry bankNameEntry, bankAccountEntry;
		private LabelEntry contactPersonEntry, contactPhoneEntry, contactFaxEntry;

		private LabelPicker creditCardPicker;
		private LabelEntry newCardNumberEntry, newCardExpiryEntry, newCardCvvEntry, newCardNameEntry;
		/// <summary>
		/// Starts empty here; nothing in the constructor adds card entries.
		/// </summary>
		private Dictionary<string, int> creditCardsList;

		private LabelEntry referencesEntry;

		private LabelCustomSwitch referenceAgreementSwitch;

		private LabelPicker preferredPaymentPicker;
		private Dictionary<string, int> preferredPaymentList;

		private LabelEntry referralRepEntry, spendingLimitEntry;
		private LabelEntry picTailTagEntry;

		private LabelEntry settlingAgentEntry, settlingAgentNameEntry, settlingAgentPhoneEntry;

		private LabelEntry membershipIdEntry;
		private Dictionary<string, int> shooterList;
		private LabelPicker shooterPicker;
		private Dictionary<string, int> collectorList;
		private LabelPicker collectorPicker;
		private LabelEntry gunClubNameEntry;

		private LabelEntry fflPalEntry;
		private LabelDatePicker fflPalExpiryDatePicker;

		private Dictionary<string, int> shippingPrefList;
		private LabelPicker shippingPrefPicker;

		private LabelEntry howHeardEntry;

		/// <summary>
		/// Each radio group is built with a string name of its own ("outbidEmail", "outbidText",
		/// "reminderEmail").
		/// </summary>
		private LabelRadioButtonGroup outbidEmail, outbidText, reminderEmail;
		private Switch agreementSwitch;

		/// <summary>
		/// Builds all controls in a fixed order, stores auctionID, adds the Menu toolbar item, and
		/// calls buildUI last. It makes no network calls itself.
		/// </summary>
		public GetApprovedPage(int auctionID)
		{
			// Gives birthdate a starting value, since DateTime is a value type and would otherwise
			// be default(DateTime).
			birthdate = DateTime.Now;

			// Fixed-width (250), centred green button with white text and rounded corners. Its
			// click handling is not attached in the constructor.
			submitButton = new Button {Text = "Confirm Your Information"};
			submitButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
			submitButton.FontSize = 14;
			submitButton.TextColor = Color.White;
			submitButton.Margin = new Thickness(0, 10, 0, 0);
			submitButton.WidthRequest = 250;
			submitButton.HorizontalOptions = LayoutOptions.Center;
			submitButton.CornerRadius = 10;

			salutationPicker = new LabelPicker {PickerTitle = "Salutation", LabelText = "Salutation"};
			// Keys must be unique within a Dictionary, so only one blank entry is possible. The
			// blank key "" keeps a null value rather than an empty string.
			salutationList = new Dictionary<string, string>
			{
				{"", null},
				{"Sir", "Sir"},
				{"Mrs", "Mrs"},
				{"Ms", "Ms"},
				{"Mr", "Mr"},
				{"Dr", "Dr"},
				{"Prof", "Prof"},
				{"Master", "Master"},
				{"Madam", "Madam"}
			};

			// The Next return type is set on entries that lead on to another field. Entries that
			// end a group leave it unset, and contactFaxEntry uses Done.
			fNameEntry = new LabelEntry{PlaceholderText = "First Name", LabelText = "First Name", HorizontalOptions = LayoutOptions.Center, ReturnType = BaseEntry.ReturnTypes.Next};
			mNameEntry = new LabelEntry {PlaceholderText = "Middle Name", LabelText = "Middle Name", HorizontalOptions = LayoutOptions.Center};
			lNameEntry = new LabelEntry {PlaceholderText = "Last Name", LabelText = "Last Name", HorizontalOptions = LayoutOptions.Center};
			suffixPicker = new LabelPicker {PickerTitle = "Suffix", LabelText = "Suffix"};
			suffixList = new Dictionary<string, string>
			{
				{"", null},
				{"Jr", "Jr"},
				{"Sr", "Sr"},
				{"MD", "MD"},
				{"PhD", "PhD"}
			};

			companyNameEntry = new LabelEntry {PlaceholderText = "Company Name", LabelText = "Company Name", ReturnType = BaseEntry.ReturnTypes.Next};
			// A numeric keyboard is used for the tax number, while the phone entries use
			// Keyboard.Telephone.
			taxNumberEntry = new LabelEntry
				{PlaceholderText = "Resale Tax Number", LabelText = "Resale Tax Number", ReturnType = BaseEntry.ReturnTypes.Next, EntryKeyboard = Keyboard.Numeric};

			bCareOfEntry = new LabelEntry {PlaceholderText = "Care of", LabelText = "Care of", HorizontalOptions = LayoutOptions.Center, ReturnType = BaseEntry.ReturnTypes.Next};
			// Items are shown through their Name property, so this picker expects objects that
			// expose Name rather than plain strings.
			billingCountryPicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), LabelText = "Billing Country"};
			addressEntry = new LabelEntry
				{PlaceholderText = "Billing Address", LabelText = "Billing Address", ReturnType = BaseEntry.ReturnTypes.Next};
			cityEntry = new LabelEntry {PlaceholderText = "Billing City", LabelText = "Billing City", ReturnType = BaseEntry.ReturnTypes.Next};
			// The province picker title asks for a country first. The free-text province entry
			// below starts hidden, so the picker is the visible province input at first.
			billingProvincePicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), PickerTitle = "Select a Country First", LabelText = "Billing Province/State"};
			provinceEntry = new LabelEntry
				{PlaceholderText = "Billing Province/State", LabelText = "Billing Province/State", IsVisible = false, ReturnType = BaseEntry.ReturnTypes.Next};
			postalEntry = new LabelEntry {PlaceholderText = "Billing Postal Code", LabelText = "Billing Postal Code"};

			sameShippingAddressSwitch = new Switch {HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.StartAndExpand};

			addressTypePicker = new LabelPicker {PickerTitle = "Address Type", LabelText = "Address Type"};
			// Two address types: Residential is 0 and Business is 1.
			addressTypeList = new Dictionary<string, int> {{"Residential", 0}, {"Business", 1}};

			sCareOfEntry = new LabelEntry {PlaceholderText = "Care of", LabelText = "Care of", HorizontalOptions = LayoutOptions.Center, ReturnType = BaseEntry.ReturnTypes.Next};

			shippingAddressLabel = new Label {Text = "Shipping Address Information (Required)", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center};

			shippingCountryPicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), LabelText = "Shipping Country"};
			addressSEntry = new LabelEntry
				{PlaceholderText = "Shipping Address", LabelText = "Shipping Address", ReturnType = BaseEntry.ReturnTypes.Next};
			citySEntry = new LabelEntry {PlaceholderText = "Shipping City", LabelText = "Shipping City", ReturnType = BaseEntry.ReturnTypes.Next};
			// Unlike the billing province entry, this one sets no LabelText, only a placeholder.
			// It also starts hidden.
			provinceSEntry = new LabelEntry
				{PlaceholderText = "Shipping Province/State", IsVisible = false, ReturnType = BaseEntry.ReturnTypes.Next};
			shippingProvincePicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), PickerTitle = "Select a Country First", LabelText = "Shipping Province/State"};
			postalSEntry = new LabelEntry
				{PlaceholderText = "Shipping Postal Code", LabelText = "Shipping Postal Code", ReturnType = BaseEntry.ReturnTypes.Next};

			cellPhoneEntry = new LabelEntry {PlaceholderText = "Cell Phone Number", LabelText = "Cell Phone Number", EntryKeyboard = Keyboard.Telephone, ReturnType = BaseEntry.ReturnTypes.Next};
			homePhoneEntry = new LabelEntry {PlaceholderText = "Home Phone Number", LabelText = "Home Phone Number", EntryKeyboard = Keyboard.Telephone, ReturnType = BaseEntry.ReturnTypes.Next};
			workPhoneEntry = new LabelEntry {PlaceholderText = "Work Phone Number", LabelText = "Work Phone Number", EntryKeyboard = Keyboard.Telephone, ReturnType = BaseEntry.ReturnTypes.Next};
			faxEntry = new LabelEntry {PlaceholderText = "Fax Number", LabelText = "Fax Number", EntryKeyboard = Keyboard.Telephone};

			idTypePicker = new LabelPicker {PickerTitle = "Identification Type", LabelText = "Identification Type"};
			// Three ID types with codes 1, 2 and 3, in that insertion order.
			idTypeList = new Dictionary<string, int>
			{
				{"Picture ID / Driver's License", 1},
				{"SSN (USA) / SIN (Canada)", 2},
				{"Other Government ID", 3},
			};
			idNumberEntry = new LabelEntry {PlaceholderText = "ID Number", LabelText = "ID Number", ReturnType = BaseEntry.ReturnTypes.Next};
			// The ID country picker shows items by Name, like the billing and shipping country
			// pickers.
			idCountryPicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), LabelText = "ID Country", PickerTitle = "ID Country"};
			idProvincePicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), PickerTitle = "Select a Country First", LabelText = "ID Province/State"};
			// Starts hidden, like the other free-text province entries, leaving idProvincePicker
			// as the visible input.
			idProvinceEntry = new LabelEntry {PlaceholderText = "Identification Province", LabelText = "Identification Province", IsVisible = false};

			birthdateDatePicker = new LabelDatePicker {LabelText = "Birth Date"};

			birthPlaceEntry = new LabelEntry {PlaceholderText = "Birth Place", LabelText = "Birth Place", ReturnType = BaseEntry.ReturnTypes.Next};

			bankNameEntry = new LabelEntry {PlaceholderText = "Bank Name", LabelText = "Bank Name", ReturnType = BaseEntry.ReturnTypes.Next};
			bankAccountEntry = new LabelEntry
				{PlaceholderText = "Bank Account Number", LabelText = "Bank Account Number", ReturnType = BaseEntry.ReturnTypes.Next};

			contactPersonEntry = new LabelEntry {PlaceholderText = "Contact Person", LabelText = "Contact Person", ReturnType = BaseEntry.ReturnTypes.Next};
			contactPhoneEntry = new LabelEntry
				{PlaceholderText = "Contact Phone", EntryKeyboard = Keyboard.Telephone, LabelText = "Contact Phone", ReturnType = BaseEntry.ReturnTypes.Next};
			// The only entry given the Done return type, marking the end of the contact group.
			contactFaxEntry = new LabelEntry
				{PlaceholderText = "Contact Fax", EntryKeyboard = Keyboard.Telephone, LabelText = "Contact Fax", ReturnType = BaseEntry.ReturnTypes.Done};

			creditCardPicker = new LabelPicker {PickerTitle = "Credit Cards", LabelText = "Credit Cards"};
			newCardNumberEntry = new LabelEntry
			{
				PlaceholderText = "Credit Card Number",
				LabelText = "Credit Card Number",
				EntryKeyboard = Keyboard.Numeric, ReturnType = BaseEntry.ReturnTypes.Next
			};
			newCardExpiryEntry = new LabelEntry
			{
				PlaceholderText = "Expiry Date (MM/YY)",
				LabelText = "Expiry Date (MM/YY)", 
				EntryKeyboard = Keyboard.Numeric, ReturnType = BaseEntry.ReturnTypes.Next
			};
			newCardCvvEntry = new LabelEntry
			{
				PlaceholderText = "CVV/CVC Code",
				LabelText = "CVV/CVC Code",
				EntryKeyboard = Keyboard.Numeric, ReturnType = BaseEntry.ReturnTypes.Next
			};
			newCardNameEntry = new LabelEntry
			{
				PlaceholderText = "Card Holder Name",
				LabelText = "Card Holder Name",
			};
			// Starts empty; the constructor adds no cards.
			creditCardsList = new Dictionary<string, int>();

			referencesEntry = new LabelEntry
				{PlaceholderText = "References", LabelText = "References", HorizontalOptions = LayoutOptions.Center};
			// A custom switch whose label text is red, asking the user to accept the references
			// terms.
			referenceAgreementSwitch = new LabelCustomSwitch
			{
				HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.StartAndExpand, LabelText = "Click to agree to the 'references' terms above", LabelTextColor = Color.Red
			};

			preferredPaymentPicker = new LabelPicker {PickerTitle = "Preferred Payment Method", LabelText = "Preferred Payment Method"};
			// Starts empty, like the card, shooter, collector and shipping-preference
			// dictionaries.
			preferredPaymentList = new Dictionary<string, int>();

			referralRepEntry = new LabelEntry {PlaceholderText = "Referral Representative", LabelText = "Referral Representative"};
			spendingLimitEntry = new LabelEntry
				{PlaceholderText = "Spending Limit Amount", LabelText = "Spending Limit Amount", EntryKeyboard = Keyboard.Numeric};
			picTailTagEntry = new LabelEntry
				{PlaceholderText = "i.e. BA-123456", LabelText = "PIC/Tail Tag Number", ReturnType = BaseEntry.ReturnTypes.Next};

			settlingAgentEntry = new LabelEntry
				{PlaceholderText = "i.e. DLS, Elders, Landmar", LabelText = "Settling Agent", ReturnType = BaseEntry.ReturnTypes.Next};
			settlingAgentNameEntry = new LabelEntry
				{PlaceholderText = "Settling Agent Name", LabelText = "Settling Agent Name", ReturnType = BaseEntry.ReturnTypes.Next};
			settlingAgentPhoneEntry = new LabelEntry
				{PlaceholderText = "Settling Agent Phone", LabelText = "Settling Agent Phone", EntryKeyboard = Keyboard.Telephone};

			membershipIdEntry = new LabelEntry {PlaceholderText = "Membership ID", LabelText = "Membership ID"};
			// The shooter and collector dictionaries start empty, and neither picker is given
			// items here.
			shooterList = new Dictionary<string, int>();
			shooterPicker = new LabelPicker {PickerTitle = "Are you a shooter?", LabelText = "Are you a shooter?"};
			collectorList = new Dictionary<string, int>();
			collectorPicker = new LabelPicker {PickerTitle = "Are you a registered collector?", LabelText = "Are you a registered collector?"};
			gunClubNameEntry = new LabelEntry {PlaceholderText = "Name of Gun Club", LabelText = "Name of Gun Club"};

			fflPalEntry = new LabelEntry {PlaceholderText = "FFL / PAL License", LabelText = "FFL / PAL License"};
			// The expiry picker starts at DateTime.Now, but the fflPalExpiryDate field is not tied
			// to it in the constructor.
			fflPalExpiryDatePicker = new LabelDatePicker {DatePickerDate = DateTime.Now, LabelText = "FFL / PAL License Expiry Date"};

			shippingPrefList = new Dictionary<string, int>();
			shippingPrefPicker = new LabelPicker {PickerTitle = "Shipping Preference", LabelText = "Shipping Preference"};

			howHeardEntry = new LabelEntry {PlaceholderText = "How did you hear about our auction?", LabelText = "How did you hear about our auction?"};

			outbidEmail = new LabelRadioButtonGroup("outbidEmail") {LabelText = "Email me when I am outbid"};
			outbidText = new LabelRadioButtonGroup("outbidText")
				{LabelText = "Text me when I am outbid (cell phone must be verified)"};
			reminderEmail = new LabelRadioButtonGroup("reminderEmail")
				{LabelText = "Email me a reminder the day before the auction starts"};
			agreementSwitch = new Switch {HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.StartAndExpand};

			// The ID is stored only after all controls exist and before buildUI runs.
			_auctionID = auctionID;
			BackgroundColor = Color.White;
			// The Menu action casts Application.Current.MainPage with `as`. It relies on that page
			// being a MainPage, and sets IsPresented on it to true.
			ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
			{
				(Application.Current.MainPage as MainPage).IsPresented = true;
			}));

			BackgroundColor = Color.White;

			// Called after every control and dictionary above has been created.
			buildUI();
		}

		/// <summary>
		/// Sends a GET to the CommonAPI base plus the GetApproved template with "{{auctionID}}"
		/// replaced by the ID. For example, auctionID 42 puts "42" in that spot. A JSON body is
		/// deserialized into GetApprovedObject. A body that is not JSON is returned as a new object
		/// whose ApprovalStatus holds the raw text. The result is null when no response arrives or
		/// the status is not a success.
		/// </summary>
		private async Task<GetApprovedObject> LoadData(int auctionID)
		{
			HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.GetApproved.Replace("{{auctionID}}", auctionID.ToString()));
			if (response != null && response.IsSuccessStatusCode)
			{
				// The body is read only for successful responses.
				string content = await response.Content.ReadAsStringAsync();
				try
				{
					GetApprovedObject getApprovedObject = JsonConvert.DeserializeObject<GetApprovedObject>(content);
					return getApprovedObject;
				}
				catch (JsonReaderException)
				{
					// Wrapping the plain-text reply means the caller gets an object instead of
					// null. ApprovalStatus carries the server's text, and the other members keep
					// their defaults.
					GetApprovedObject getApprovedObject = new GetApprovedObject();
					getApprovedObject.ApprovalStatus = content;
					return getApprovedObject;
				}
			}
			// Covers both a null response from Api.SendRequestAsync and any non-success HTTP
			// status.
			return null;
		}

		/// <summary>
		/// Sends a GET to CommonAPI plus Endpoints.Locations. It deserializes a LocationsObject and
		/// returns its locations list.
		/// </summary>
		private async Task<List<Location>> LoadLocations()
		{
			HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Locations);
			if (response != null && response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync();
				try
				{
					// The reply is wrapped: the list sits in the locations member of a
					// LocationsObject, not at the top level of the JSON.
					LocationsObject locations = JsonConvert.DeserializeObject<LocationsObject>(content);
					return locations.locations;
				}
				catch (JsonReaderException)
				{
					// Unlike LoadData, text that cannot be parsed gives null here, not a wrapped
					// object.
					return null;
				}
			}
			// Null for a missing response or a non-success status, the same as in LoadData.
			return null;
		}
	}
}
