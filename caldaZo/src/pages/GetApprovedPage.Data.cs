/*
 * Part of the approval page that fetches the bidder's approval data and the location list over
 * HTTP, then wires the country, province, shipping and card pickers to switch which fields are
 * shown. Get and GetLocations build a CommonAPI URL, return null when there is no response or a
 * non-success status, and otherwise deserialize the JSON body with Newtonsoft.
 * SetupLocationPickers builds one location list and captures it in every handler, so the province
 * choices always come from that single list. The handlers read getApprovedData, so it must be set
 * before any picker fires.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using caldaZo.library.controls.Pickers;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.resources;

using Newtonsoft.Json;

using Plugin.FirebasePushNotification;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using caldaZo.components.views;
using caldaZo.components.cells.BidderApproval;

namespace caldaZo.pages
{
	public partial class GetApprovedPage : ContentPageExtendedView
	{
		/// <summary>
		/// Response shape for Get. When the body is not readable JSON, only ApprovalStatus is
		/// filled, and it holds the raw text.
		/// </summary>
		public class GetApprovedObject
		{
			public BidderPublic Bidder { get; set; }
			public AuctionApprovalPublic AuctionApproval { get; set; }
			public string ApprovalStatus { get; set; }
			public string result { get; set; }
		}

		/// <summary>
		/// Result shape for an approval submission: a result string and a minimal approval record.
		/// </summary>
		public class GetApprovedSubmitResultObject
		{
			public string Result { get; set; }
			public AuctionApprovalPublicMinimal AuctionApproval { get; set; }
		}

		/// <summary>
		/// Error payload: an error string plus a list of detail messages.
		/// </summary>
		public class ValidationError
		{
			public string error { get; set; }
			public List<string> info { get; set; }
		}

		/// <summary>
		/// Puts auctionID in place of the {{auctionID}} token in the endpoint template, so auction
		/// 42 gives CommonAPI + the template with "42" in it.
		/// </summary>
		public static async Task<GetApprovedObject> Get(int auctionID)
		{
			HttpResponseMessage completionResponse = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.GetApproved.Replace("{{auctionID}}", auctionID.ToString()), null).ConfigureAwait(true);
			if (completionResponse != null)
			{
				if (completionResponse.IsSuccessStatusCode == true)
				{
					string completionResponseString = await completionResponse.Content.ReadAsStringAsync();
					try
					{
						GetApprovedObject rObj = JsonConvert.DeserializeObject<GetApprovedObject>(completionResponseString);
						return rObj;
					}
					catch (JsonReaderException)
					{
						GetApprovedObject rObj = new GetApprovedObject();
						rObj.ApprovalStatus = completionResponseString;
						return rObj;
					}
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Returns the locations array from the wrapper object, or null on a missing response, a
		/// non-success status or unreadable JSON.
		/// </summary>
		public static async Task<List<Location>> GetLocations()
		{
			HttpResponseMessage completionResponse = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Locations, null).ConfigureAwait(true);
			if (completionResponse != null)
			{
				if (completionResponse.IsSuccessStatusCode == true)
				{
					string completionResponseString = await completionResponse.Content.ReadAsStringAsync();
					try
					{
						var locations = JsonConvert.DeserializeObject<LocationsObject>(completionResponseString).locations;
						return locations;
					}
					catch (JsonReaderException)
					{
						return null;
					}
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// This is async void, so the handlers below are attached only after the await finishes,
		/// and callers cannot wait for that.
		/// </summary>
		private async void SetupLocationPickers()
		{
			List<Location> locations = new List<Location>();
			// The cached settings list is used unless it is null or a refresh is flagged. A failed
			// fetch leaves the list empty, so every country then falls back to the free-text
			// province entry.
			if (App.ApplicationSetting.Settings.locations == null || App.ApplicationSetting.Settings.refreshSettings == true)
			{
				List<Location> tmplocations = await GetApprovedPage.GetLocations();
				if (tmplocations != null)
				{
					locations = tmplocations;
				}
			}
			else
			{
				locations = App.ApplicationSetting.Settings.locations;
			}

			// Child locations decide the province control. If the selected country has LocationID
			// 5, every location with ParentLocationID 5 becomes a province choice.
			this.billingCountryPicker.Picker.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				bcountryIndex = this.billingCountryPicker.Picker.SelectedIndex;
				if (locations.FindAll((Location x) => x.ParentLocationID == ((Location)(this.billingCountryPicker.Picker.SelectedItem)).LocationID).Count > 0)
				{
					this.billingProvincePicker.Picker.ItemsSource = locations.FindAll((Location x) => x.ParentLocationID == ((Location)(this.billingCountryPicker.Picker.SelectedItem)).LocationID);
					this.billingProvincePicker.IsVisible = true;
					this.billingProvincePicker.PickerTitle = "Select a Province/State";
					this.provinceEntry.Entry.Text = "";
					this.provinceEntry.IsVisible = false;

					// Restores the bidder's saved province, matched by ID or by name, after the
					// new ItemsSource is set. Setting it earlier would let the source swap reset
					// the choice.
					if (getApprovedData.Bidder != null)
					{
						if (getApprovedData.Bidder.BillingProvinceLocationID > 0 || string.IsNullOrWhiteSpace(getApprovedData.Bidder.BillingProvince) == false)
						{
							this.billingProvincePicker.Picker.SelectedItem = locations.Find((Location x) => x.LocationID == getApprovedData.Bidder.BillingProvinceLocationID || x.Name == getApprovedData.Bidder.BillingProvince);
						}
					}

					// Keyboard navigation from the city field goes to whichever province control
					// is visible.
					this.cityEntry.Entry.NextPicker = this.billingProvincePicker.Picker;

				}
				else
				{
					this.billingProvincePicker.IsVisible = false;
					this.provinceEntry.IsVisible = true;
					cityEntry.Entry.Next = provinceEntry.Entry;
				}

			};

			// Mirrors the billing handler for the shipping address, storing the index in
			// scountryIndex and using the shipping province fields.
			this.shippingCountryPicker.Picker.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				scountryIndex = this.shippingCountryPicker.Picker.SelectedIndex;
				if (locations.FindAll((Location x) => x.ParentLocationID == ((Location)(this.shippingCountryPicker.Picker.SelectedItem)).LocationID).Count > 0)
				{
					this.shippingProvincePicker.Picker.ItemsSource = locations.FindAll((Location x) => x.ParentLocationID == ((Location)(this.shippingCountryPicker.Picker.SelectedItem)).LocationID);
					this.shippingProvincePicker.IsVisible = true;
					this.shippingProvincePicker.PickerTitle = "Select a Province/State";
					this.provinceSEntry.Entry.Text = "";
					this.provinceSEntry.IsVisible = false;

					this.citySEntry.Entry.NextPicker = this.shippingProvincePicker.Picker;

					if (getApprovedData.Bidder != null)
					{
						if (getApprovedData.Bidder.ShippingProvinceLocationID > 0 || string.IsNullOrWhiteSpace(getApprovedData.Bidder.ShippingProvince) == false)
						{
							this.shippingProvincePicker.Picker.SelectedItem = locations.Find((Location x) => x.LocationID == getApprovedData.Bidder.ShippingProvinceLocationID || x.Name == getApprovedData.Bidder.ShippingProvince);
						}
					}

				}
				else
				{
					this.shippingProvincePicker.IsVisible = false;
					this.provinceSEntry.IsVisible = true;
					citySEntry.Entry.Next = provinceSEntry.Entry;
				}

			};

			// Switched on, it hides every shipping field. Switched off, it shows them again and
			// picks the province picker or the text entry with the same child-location test.
			this.sameAsBillingAddressSWT.Toggled += (o, e) =>
			{
				if (e.Value == true)
				{
					this.shippingAddressLabel.IsVisible = false;
					this.shippingCountryPicker.IsVisible = false;
					this.addressSEntry.IsVisible = false;
					this.citySEntry.IsVisible = false;
					this.provinceSEntry.IsVisible = false;
					this.shippingProvincePicker.IsVisible = false;
					this.postalSEntry.IsVisible = false;
				}
				else
				{
					this.shippingAddressLabel.IsVisible = true;
					this.shippingCountryPicker.IsVisible = true;
					this.addressSEntry.IsVisible = true;
					this.citySEntry.IsVisible = true;
					// Checks that SelectedItem is not null first, because no country may be chosen
					// yet when the switch is turned off.
					if (this.shippingCountryPicker.Picker.SelectedItem != null && locations.FindAll((Location x) => x.ParentLocationID == ((Location)(this.shippingCountryPicker.Picker.SelectedItem)).LocationID).Count > 0)
					{
						this.shippingProvincePicker.IsVisible = true;
						this.provinceSEntry.IsVisible = false;
					}
					else
					{
						this.shippingProvincePicker.IsVisible = false;
						this.provinceSEntry.IsVisible = true;
					}
					this.postalSEntry.IsVisible = true;
				}
			};

			// Same child-location test for the ID-issuing country. Focus then moves to the
			// province control that is visible.
			this.idCountryPicker.Picker.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				if (locations.FindAll((Location x) => x.ParentLocationID == ((Location)((Picker)this.idCountryPicker.Picker).SelectedItem).LocationID).Count > 0)
				{
					this.idProvincePicker.Picker.ItemsSource = locations.FindAll((Location x) => x.ParentLocationID == ((Location)(this.idCountryPicker.Picker.SelectedItem)).LocationID);
					this.idProvincePicker.Picker.Title = "";
					this.idProvincePicker.IsVisible = true;
					this.idProvinceEntry.IsVisible = false;
					this.idProvincePicker.Picker.Focus();
				}
				else
				{
					this.idProvincePicker.IsVisible = false;
					this.idProvinceEntry.IsVisible = true;
					this.idProvinceEntry.Entry.Focus();
				}
			};

			// Note shown only while new-card fields are visible and a charge applies.
			var authForMsg = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				Text = "",
				TextColor = Colours.LabelDefaultColor,
				IsVisible = false,
				FontSize = 13
			};

			this.creditCardPicker.Picker.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				// Which index means "enter a new card" depends on whether payment details are
				// optional. It is index 1 when they are optional and index 0 when they are not.
				if ((getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional == true && creditCardPicker.Picker.SelectedIndex == 1)
					|| (getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional == false && creditCardPicker.Picker.SelectedIndex == 0))
				{
					this.newCardNumberEntry.IsVisible = true;
					this.newCardExpiryEntry.IsVisible = true;
					this.newCardCvvEntry.IsVisible = true;
					this.newCardNameEntry.IsVisible = true;
					// Shown when there is an event fee or a deposit shortfall. With a required
					// minimum of 100 and 40 on file, 100 − 40 = 60 > 0, so the note shows.
					authForMsg.IsVisible = getApprovedData.AuctionApproval.EventFee > 0 || ((getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile) > 0);
					this.newCardNumberEntry.Focus();
				}
				else
				{
					this.newCardNumberEntry.IsVisible = false;
					this.newCardExpiryEntry.IsVisible = false;
					this.newCardCvvEntry.IsVisible = false;
					this.newCardNameEntry.IsVisible = false;
					authForMsg.IsVisible = false;
				}
			};
		}
	}
}
