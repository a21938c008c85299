/*
 * Converts between a vCard-style Card and the contact model in both directions. ToContact reads a
 * Card into a new ContactComposer and renumbers emails, addresses, URIs and telephones per
 * upper-cased purpose, as in WORK_1 and WORK_2. UpdateCardFromContact writes a contact back into a
 * new or existing Card for version 3.0 or 4.0. The private helpers come in pairs:
 * GetAddresses/SetAddresses and GetHomepages/SetHomepages read and replace card properties.
 * GetGroup/SetGroup with GetGroupFromPurpose move an address purpose to and from HOME, WORK or
 * X-GROUP parameters. ContactAddress is the mutable, null-rejecting address value those helpers
 * produce.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MailClient.Attachments;
using MailClient.Collections;
using MailClient.Mail;

namespace MailClient.Contact
{
	#region public static class ContactConvert

	public static class ContactConvert
	{
		public static IContact ToContact(MailClient.iCalendar.Card card)
		{
			var contactType = ContactType.Contact;
			// Kind values other than group and org, including null, give an ordinary contact.
			switch (card.Kind) {
				case "group":
					contactType = ContactType.DistributionList;
					break;
				case "org":
					contactType = ContactType.Organization;
					break;
			}
			var contact = new ContactComposer(contactType);
			contact.Comment = card.Note ?? string.Empty;
			contact.Gender = card.Gender;
			var caption = card.FormattedName;
			ContactName name;
			var parts = card.StructuredName;
			// A structured name wins when it parses, and the formatted name then only overrides
			// its display name. Otherwise the formatted name is parsed. If that also fails, the
			// result is a name whose only non-empty part is the caption text, or empty when there
			// is no caption.
			if (parts != null && TryParseName(parts, out name)) {
				if (caption != null) {
					name.DisplayName = caption;
				}
			} else if (caption == null || !ContactName.TryParse(caption, out name)) {
				name = new ContactName(string.Empty, string.Empty, string.Empty, caption ?? string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
			}

			contact.Name.DisplayName = card.DisplayName ?? name.DisplayName;
			contact.Name.FirstName = name.FirstName;
			contact.Name.Initials = name.Initials;
			contact.Name.LastName = name.LastName;
			contact.Name.MiddleName = name.MiddleName;
			contact.Name.NickName = card.Nickname ?? name.NickName;
			contact.Name.Prefix = name.Prefix;
			contact.Name.Salutation = card.Salutation ?? string.Empty;
			contact.Name.Suffix = name.Suffix;

			// Without an explicit FileAs the value is "Last, First" with trailing spaces and
			// commas removed, so a contact with only a last name gives just that last name.
			contact.FileAs = card.FileAs ?? (name.LastName + ", " + name.FirstName).TrimEnd(new char[] { ' ', ',' });

			contact.Title = card.Title ?? string.Empty;
			contact.Profession = card.Role ?? string.Empty;

			foreach (var categoryName in card.Categories) {
				// Category names are trimmed and resolved through the shared CategoriesManager as
				// contact categories.
				var category = Categories.CategoriesManager.Instance.GetCategory(categoryName.Trim(), Categories.CategoryParentTypes.Contact);
				contact.Categories.Add(category);
			}

			contact.PrivacyClass = card.Class;

			{
				// One counter map serves both the email loop and the members loop below, so
				// member-only addresses continue the EMAIL numbering.
				var purposes = new Dictionary<string, int>();

				foreach (var item in card.Emails) {
					var cItem = new ContactEmail(item);
					var purpose = cItem.Purpose.ToUpper();
					if (purpose == string.Empty) {
						purpose = "EMAIL";
					}
					int purposeCounter;
					if (purposes.TryGetValue(purpose, out purposeCounter) == false) {
						purposeCounter = 1;
					}
					// The map holds the next free number per purpose. Two work emails followed by
					// one without a purpose become WORK_1, WORK_2 and EMAIL_1.
					cItem.Purpose = string.Format("{0}_{1}", purpose, purposeCounter++);
					purposes[purpose] = purposeCounter;
					contact.Emails.Add(cItem);
				}

				foreach (var item in card.Members) {
					// Only mailto members are used. The seven-character prefix is stripped, and an
					// address already among the emails, compared case-insensitively, is not added
					// a second time.
					if (item.Uri.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase)) {
						var address = item.Uri.Substring(7);
						var include = false;
						foreach (ContactEmail email in contact.Emails) {
							if (email.Email.Address.Equals(address, StringComparison.InvariantCultureIgnoreCase)) {
								include = true;
								break;
							}
						}
						if (include == false) {
							var purpose = "EMAIL";
							int purposeCounter;
							if (purposes.TryGetValue(purpose, out purposeCounter) == false) {
								purposeCounter = 1;
							}
							var purposeString = string.Format("{0}_{1}", purpose, purposeCounter++);
							purposes[purpose] = purposeCounter;

							contact.Emails.Add(new ContactEmail(new MailAddress(item.Name, address), purposeString ?? string.Empty, string.Empty, false));
						}
					}
				}

				foreach (var item in card.InstantMessengers) {
					contact.InstantMessengers.Add(new ContactIM(item));
				}

				{
					// Addresses get their own counter map, with OTHER for an empty purpose. The
					// Purpose is reassigned on the ContactAddress objects that GetAddresses
					// yields.
					var addressPurposes = new Dictionary<string, int>();

					foreach (ContactAddress item in GetAddresses(card)) {
						var purpose = item.Purpose.ToUpper();
						if (string.IsNullOrEmpty(purpose)) {
							purpose = "OTHER";
						}
						int purposeCounter;
						if (addressPurposes.TryGetValue(purpose, out purposeCounter) == false) {
							purposeCounter = 1;
						}
						item.Purpose = string.Format("{0}_{1}", purpose, purposeCounter++);
						addressPurposes[purpose] = purposeCounter;
						contact.Addresses.Add(item);
					}

					contact.Birthday = card.Birthday;
					contact.Description = card.Role ?? string.Empty;

					var organization = card.Organization;
					if (organization != null && organization.Length > 0) {
						// The first component becomes Organization and the second Department. Each
						// further component that is not blank is appended with a comma, so
						// [Org],[Sales],[North] gives Department "Sales, North". Values inside one
						// component are also joined with ", ".
						contact.Organization = string.Join(", ", organization[0]);
					}
					if (organization != null && organization.Length > 1) {
						contact.Department = string.Join(", ", organization[1]);
						for (int i = 2; i < organization.Length; i++) {
							var department = string.Join(", ", organization[i]).Trim();
							if (!string.IsNullOrEmpty(department)) {
								contact.Department += ", " + department;
							}
						}
					}

					contact.Avatar = card.Photo;
					// The embedded photo is preferred; the logo is used only when no photo is
					// present.
					if (contact.Avatar == null) {
						contact.Avatar = card.Logo;
					}

					{
						var uriList = new List<IContactHomepage>();
						// The order of this list (URL, FBURL, CALADRURI, CALURI, then the photo
						// and logo URIs) decides which entry of a purpose is numbered 1.
						uriList.AddRange(GetHomepages(card, "URL"));
						uriList.AddRange(GetHomepages(card, "FBURL"));
						uriList.AddRange(GetHomepages(card, "CALADRURI"));
						uriList.AddRange(GetHomepages(card, "CALURI"));
						string text;
						if ((text = card.PhotoUri) != null) {
							uriList.Add(new ContactHomepage(text, "PHOTO", string.Empty));
						}
						if ((text = card.LogoUri) != null) {
							uriList.Add(new ContactHomepage(text, "LOGO", string.Empty));
						}

						var uriPurposes = new Dictionary<string, int>();

						// Each entry is copied into a new ContactHomepage before its purpose is
						// renumbered, with URL used when the purpose is empty.
						foreach (IContactHomepage item in uriList) {
							var cItem = new ContactHomepage(item);
							var purpose = cItem.Purpose.ToUpper();
							if (purpose == string.Empty) {
								purpose = "URL";
							}
							int purposeCounter;
							if (uriPurposes.TryGetValue(purpose, out purposeCounter) == false) {
								purposeCounter = 1;
							}
							cItem.Purpose = string.Format("{0}_{1}", purpose, purposeCounter++);
							uriPurposes[purpose] = purposeCounter;
							contact.URIs.Add(cItem);
						}
					}

					{
						var telephonePurposes = new Dictionary<string, int>();

						foreach (ContactTelephone item in card.Telephones) {
							var cItem = new ContactTelephone(item);
							var purpose = cItem.Purpose.ToUpper();
							if (purpose == string.Empty) {
								purpose = "OTHER";
							}
							int purposeCounter;
							if (telephonePurposes.TryGetValue(purpose, out purposeCounter) == false) {
								purposeCounter = 1;
							}
							cItem.Purpose = string.Format("{0}_{1}", purpose, purposeCounter++);
							telephonePurposes[purpose] = purposeCounter;
							// Only MANAGER_1 and ASSISTANT_1 fill the dedicated phone fields;
							// later ones such as MANAGER_2 stay in the telephone list.
							// UpdateCardFromContact writes these fields back under the same _1
							// purposes.
							switch (cItem.Purpose) {
								case "MANAGER_1":
									contact.ManagersPhone = cItem.Telephone ?? string.Empty;
									break;
								case "ASSISTANT_1":
									contact.AssistantsPhone = cItem.Telephone ?? string.Empty;
									break;
								default:
									contact.Telephones.Add(cItem);
									break;
							}
						}
					}

					foreach (IAttachment attachment in card.Attachments) {
						contact.Attachments.Add(attachment);
					}

					contact.AssistantsName = card.RelatedAssistant ?? string.Empty;
					contact.ManagersName = card.RelatedManager ?? string.Empty;
					contact.Spouse = card.RelatedSpouse ?? string.Empty;
					contact.Children = card.RelatedChild ?? string.Empty;
					contact.Anniversary = card.Anniversary;
					contact.Office = card.Office ?? string.Empty;
					contact.ReferredBy = card.RelatedReferredBy ?? string.Empty;
					contact.Hobbies = card.Hobbies ?? string.Empty;
					contact.BankAccount = card.BankAccount ?? string.Empty;
					foreach (string language in card.Langs) {
						contact.LanguageList.Add(language);
					}

					return contact;
				}
			}
		}

		public static MailClient.iCalendar.Card ToCard(IContact contact)
		{
			// Returns the contact's own Card property; no conversion happens here.
			return contact.Card;
		}

		public static void UpdateCardFromContact(ref MailClient.iCalendar.Card card, IContact contact)
		{
			// Defaults to version 4.0 output.
			UpdateCardFromContact(ref card, contact, new Version(4, 0));
		}

		public static void UpdateCardFromContact(ref MailClient.iCalendar.Card card, IContact contact, Version version)
		{
			// Only 3.0 and 4.0 are accepted; any other version throws before the card is touched.
			if (version.Major != 4 || version.Minor != 0) {
				if (version.Major != 3 || version.Minor != 0) {
					throw new ArgumentOutOfRangeException("version");
				}
			}
			// A null card is replaced by a fresh one with a new UID, which reaches the caller
			// through the ref parameter.
			if (card == null) {
				card = new MailClient.iCalendar.Card();
				card.CreateUid();
			}
			if (version.Major == 3) {
				card.Properties.SetTextValueProperty("VERSION", "3.0");
			}
			else {
				card.Properties.SetTextValueProperty("VERSION", "4.0");
			}

			// Types outside these three leave the card's existing Kind unchanged.
			switch (contact.Type) {
				case ContactType.DistributionList:
					card.Kind = "group";
					break;
				case ContactType.Contact:
					card.Kind = "individual";
					break;
				case ContactType.Organization:
					card.Kind = "org";
					break;
			}

			var categories = new List<string>(contact.Categories.Count);
			foreach (var category in contact.Categories) {
				categories.Add(category.Name);
			}
			card.Categories = categories.ToArray();
			card.Class = contact.PrivacyClass;
			card.Gender = contact.Gender;
			// Version 3.0 writes five single-value name components. Version 4.0 writes four and
			// puts a non-empty middle name as a second value of the component after the last name.
			if (version.Major == 3) {
				card.StructuredName = new string[][] {
					new string[] {contact.Name.LastName},
					new string[] {contact.Name.FirstName},
					new string[] {contact.Name.MiddleName},
					new string[] {contact.Name.Prefix},
					new string[] {contact.Name.Suffix}
				};
			}
			else {
				card.StructuredName = new string[][] {
					new string[] {contact.Name.LastName},
					string.IsNullOrEmpty(contact.Name.MiddleName) ? new string[] {contact.Name.FirstName} : new string[] {contact.Name.FirstName, contact.Name.MiddleName},
					new string[] {contact.Name.Prefix},
					new string[] {contact.Name.Suffix}
				};
			}
			card.DisplayName = contact.Name.DisplayName;
			card.Nickname = contact.Name.NickName;
			card.Salutation = contact.Name.Salutation;
			card.FormattedName = contact.Caption;
			card.FileAs = contact.FileAs;
			card.Title = contact.Title;
			card.Emails = contact.Emails;

			// Distribution list members are rebuilt from the emails as mailto URIs. An email
			// without a display name gets one looked up through tryFindEmailName, which may return
			// an empty string.
			if (contact.Type == ContactType.DistributionList) {
				var members = new List<MailClient.iCalendar.Member>(contact.Emails.Count);
				foreach (var email in contact.Emails) {
					var name = email.Email.Name;
					if (string.IsNullOrEmpty(name)) {
						name = tryFindEmailName(email.Email.Address);
					}
					members.Add(new MailClient.iCalendar.Member(string.Format("mailto:{0}", email.Email.Address), name));
				}
				card.Members = members;
			}

			var telephones = new List<IContactTelephone>(contact.Telephones.Count);
			foreach (var telephone in contact.Telephones) {
				telephones.Add(telephone);
			}
			// Assistant and manager phones are stored as extra telephones with the ASSISTANT_1 and
			// MANAGER_1 purposes, which ToContact routes back into the dedicated fields.
			if (contact.AssistantsPhone != string.Empty) {
				telephones.Add(new ContactTelephone(string.Empty, contact.AssistantsPhone, string.Empty, "ASSISTANT_1", string.Empty, false));
			}
			if (contact.ManagersPhone != string.Empty) {
				telephones.Add(new ContactTelephone(string.Empty, contact.ManagersPhone, string.Empty, "MANAGER_1", string.Empty, false));
			}

			card.Telephones = telephones;
			card.InstantMessengers = contact.InstantMessengers;
			SetAddresses(card, contact.Addresses);
			card.Birthday = contact.Birthday;
			card.Role = contact.Profession;
			// Organization is written as two components only when either value is set; otherwise
			// it is cleared to null.
			if (!string.IsNullOrEmpty(contact.Organization) || !string.IsNullOrEmpty(contact.Department)) {
				card.Organization = new string[][] {
					new string[] { contact.Organization}, 
					new string[] { contact.Department ?? string.Empty }
				};
			}
			else {
				card.Organization = null;
			}
			card.Note = contact.Comment;
			card.Photo = contact.Avatar;
			// Each call first removes the card's existing properties of that name, so these lists
			// replace the old values rather than add to them.
			SetHomepages(card, "CALADRURI", contact.CalendarRequestURIs);
			SetHomepages(card, "CALURI", contact.CalendarURIs);
			SetHomepages(card, "FBURL", contact.FreeBusyURIs);
			SetHomepages(card, "URL", contact.HomePageURLs);
			card.RelatedAssistant = contact.AssistantsName;
			card.RelatedManager = contact.ManagersName;
			card.RelatedSpouse = contact.Spouse;
			card.RelatedChild = contact.Children;
			card.Attachments = contact.Attachments;
			card.Anniversary = contact.Anniversary;
			card.Office = contact.Office;
			card.RelatedReferredBy = contact.ReferredBy;
			card.Hobbies = contact.Hobbies;
			card.BankAccount = contact.BankAccount;
			card.Langs = contact.LanguageList;
		}
		/// <summary>
		/// Prefers the display name of the first match whose type is Contact. Failing that, it
		/// searches the first match's emails for an exact, case-sensitive address match and returns
		/// that entry's name. Otherwise it returns an empty string.
		/// </summary>
		public static string tryFindEmailName(string mailAddress)
		{
			List<Storage.Application.Contact.ContactItem> addrList = new List <Storage.Application.Contact.ContactItem>(Storage.Application.Contact.ContactItem.FindContactByEmail (mailAddress));
			foreach (var list in addrList)
			{
				if (list.Type== ContactType.Contact)
					return list.Name.DisplayName;
			}
			if (addrList.Count > 0)
			{
				var item = addrList[0];
				foreach (IContactEmail email in item.Emails)
				{
					if (email.Email.Address.Equals (mailAddress)) return email.Email.Name;
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// Only single-value properties are used, and their value is cast to URIValue. PREF-marked
		/// properties are yielded before the rest, so they get the lower purpose numbers in
		/// ToContact. The composed property text is kept as the description, which SetHomepages
		/// later reads for its parameters.
		/// </summary>
		private static IEnumerable<IContactHomepage> GetHomepages(MailClient.iCalendar.Card card, string name)
		{
			var properties = card.Properties.FindAll(name);
			foreach (var prop in properties) {
				if (prop.Values.Count == 1 && prop.Parameters.Find("PREF") != null) {
					var uri = ((MailClient.iCalendar.URIValue)prop.Values[0]).URIData;
					yield return new ContactHomepage(uri, name, prop.Compose());
				}
			}
			foreach (var prop in properties) {
				if (prop.Values.Count == 1 && prop.Parameters.Find("PREF") == null) {
					var uri = ((MailClient.iCalendar.URIValue)prop.Values[0]).URIData;
					yield return new ContactHomepage(uri, name, prop.Compose());
				}
			}
		}

		/// <summary>
		/// Replaces every property of the given name with one property per URL. For a non-empty
		/// description, a temporary Property is built from that text and only its parameters are
		/// copied onto the new property.
		/// </summary>
		private static void SetHomepages(MailClient.iCalendar.Card card, string name, IEnumerable<IContactHomepage> urls)
		{
			card.Properties.Remove(name);
			foreach (IContactHomepage url in urls) {
				var prop = new MailClient.iCalendar.Property(name, new MailClient.iCalendar.IValue[] { new MailClient.iCalendar.Value(url.Url) });
				if (!string.IsNullOrEmpty(url.Description)) {
					var properties = new MailClient.iCalendar.Property(url.Description, new MailClient.iCalendar.IValue[0]);
					foreach (var parameter in properties.Parameters) {
						prop.Parameters.Add(parameter);
					}
				}
				card.Properties.Add(prop);
			}
		}

		/// <summary>
		/// ADR properties are yielded first, then LABEL ones, and only those with exactly one
		/// value. An ADR purpose comes from GetGroup. A LABEL purpose is the raw name of its first
		/// parameter, and its whole text becomes the street via ContactAddress.TryParse. The
		/// sequence is lazy, so the card is read as the caller enumerates it.
		/// </summary>
		private static IEnumerable<IContactAddress> GetAddresses(MailClient.iCalendar.Card card)
		{
			ContactAddress address;
			foreach (var prop in card.Properties.FindAll("ADR")) {
				if (prop.Values.Count == 1) {
					var text = ((MailClient.iCalendar.StructuredTextValue)prop.Values[0]).StructuredData;
					var group = GetGroup(prop.Parameters);
					if (TryParseAddress(text, out address)) {
						address.Purpose = group;
						yield return address;
					}
				}
			}
			foreach (var prop in card.Properties.FindAll("LABEL")) {
				if (prop.Values.Count == 1) {
					var text = ((MailClient.iCalendar.TextValue)prop.Values[0]).TextData;
					string group;
					if (prop.Parameters.Count > 0) {
						group = prop.Parameters[0].Name;
					}
					else {
						group = string.Empty;
					}
					if (ContactAddress.TryParse(text, out address)) {
						address.Purpose = group;
						yield return address;
					}
				}
			}
		}

		private static void SetAddresses(MailClient.iCalendar.Card card, IEnumerable<IContactAddress> addresses)
		{
			// Existing ADR and LABEL properties are removed first, so the card ends up holding
			// only the given addresses.
			card.Properties.Remove("ADR");
			card.Properties.Remove("LABEL");
			foreach (IContactAddress addr in addresses) {
				MailClient.iCalendar.Property property;
				// An address with no street, city, county, zip or country is written as a LABEL
				// holding only the mailing name. Otherwise it becomes a seven-component ADR that
				// starts with an empty component. TryParseAddress reads that back with the mailing
				// name taken from the second component.
				if (string.IsNullOrEmpty(addr.City) && string.IsNullOrEmpty(addr.Country) && string.IsNullOrEmpty(addr.County) && string.IsNullOrEmpty(addr.Zip) && string.IsNullOrEmpty(addr.Street)) {
					property = new MailClient.iCalendar.Property("LABEL", new MailClient.iCalendar.IValue[] { new MailClient.iCalendar.TextValue(addr.MailingName, false) });
				}
				else {
					property = new MailClient.iCalendar.Property("ADR", new MailClient.iCalendar.IValue[] { new MailClient.iCalendar.StructuredTextValue(new string[][] {
                        new string[] {string.Empty},
                        new string[] {addr.MailingName},
                        new string[] {addr.Street},
                        new string[] {addr.City},
                        new string[] {addr.County},
                        new string[] {addr.Zip},
                        new string[] {addr.Country}
                    }) });
				}
				if (addr.IsPrimary) {
					property.Parameters.Add(new MailClient.iCalendar.Parameter("PREF"));
				}
				// The purpose number is dropped before the group is written: HOME_2 becomes a bare
				// HOME parameter and Branch_1 becomes an X-GROUP of Branch.
				SetGroup(property.Parameters, GetGroupFromPurpose(addr.Purpose));
				card.Properties.Add(property);
			}
		}

		/// <summary>
		/// Multi-value components are joined with newlines. The first two components are joined
		/// into the mailing name with a space, unless the first is empty. Index 6 is passed as the country and index 5 as the
		/// zip, matching the constructor's argument order. Missing components become empty strings.
		/// </summary>
		private static bool TryParseAddress(string[][] parts, out ContactAddress address)
		{
			// An empty component list gives false and a null address, and GetAddresses then skips
			// that property.
			if (parts.Length < 1) {
				address = null;
				return false;
			}
			var values = new string[parts.Length];
			for (int i = 0; i < parts.Length; i++) {
				values[i] = string.Join("\n", parts[i]);
			}
			// In a round trip with SetAddresses, the components "", "Office", "1 Road", "Town",
			// "Shire", "123", "Land" give mailing name "Office", street "1 Road", city "Town",
			// county "Shire", zip "123" and country "Land".
			address = new ContactAddress(
				(values[0].Length > 0 ? values[0] + " " : string.Empty) + (values.Length > 1 ? values[1] : string.Empty),
				values.Length > 2 ? values[2] : string.Empty,
				values.Length > 3 ? values[3] : string.Empty,
				values.Length > 4 ? values[4] : string.Empty,
				values.Length > 6 ? values[6] : string.Empty,
				values.Length > 5 ? values[5] : string.Empty,
				string.Empty,
				string.Empty,
				string.Empty,
				false
			);
			return true;
		}

		private static string GetGroupFromPurpose(string purpose)
		{
			// The purpose is cut at the last underscore, so "WORK_2" gives "WORK" and "A_B_3"
			// gives "A_B". A purpose without an underscore is returned unchanged.
			var index = purpose.LastIndexOf('_');
			if (index != -1) {
				return purpose.Substring(0, index);
			}
			else {
				return purpose;
			}
		}

		/// <summary>
		/// Returns the first X-GROUP value immediately. Otherwise it returns the last HOME or WORK
		/// parameter seen, bare or as a TYPE value (RFC 2426, TYPE=WORK or TYPE=dom,work), or an
		/// empty string when there is neither.
		/// </summary>
		private static string GetGroup(MailClient.iCalendar.ParameterCollection parameters)
		{
			var result = string.Empty;
			foreach (var parameter in parameters) {
				// Parameter names and TYPE values are matched case-insensitively, while an X-GROUP
				// value is returned with its original case.
				var name = parameter.Name.ToUpper();
				switch (name) {
					case "HOME":
					case "WORK":
						result = name;
						break;
					case "TYPE":
						foreach (MailClient.iCalendar.ParameterValue value in parameter.Values) {
							foreach (var type in value.ParameterData.ToUpper().Split(',')) {
								if (type == "HOME" || type == "WORK")
									result = type;
							}
						}
						break;
					case "X-GROUP":
						if (parameter.Values != null && parameter.Values.Count > 0) {
							return ((MailClient.iCalendar.ParameterValue)parameter.Values[0]).ParameterData;
						}
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Only the exact upper-case HOME and WORK become bare parameters; any other non-empty
		/// name, including "home", is stored as an X-GROUP value. Existing group parameters are not
		/// removed when one is added. An empty or null name instead removes all three group
		/// parameters.
		/// </summary>
		public static void SetGroup(MailClient.iCalendar.ParameterCollection parameters, string name)
		{
			if (!string.IsNullOrEmpty(name)) {
				if (name.Equals("HOME", StringComparison.Ordinal) || name.Equals("WORK", StringComparison.Ordinal)) {
					parameters.Add(new MailClient.iCalendar.Parameter(name));
				}
				else {
					parameters.Add(new MailClient.iCalendar.Parameter("X-GROUP", new MailClient.iCalendar.ParameterValue(name, false)));
				}
			}
			else {
				parameters.Remove("HOME");
				parameters.Remove("WORK");
				parameters.Remove("X-GROUP");
			}
		}

		/// <summary>
		/// Components are read by position: the first into suffix. With more than four components,
		/// the second and third go to middleName and prefix. With four or fewer, the second
		/// component's first value goes to middleName and its remaining values to prefix. The next
		/// two components go to lastName and firstName. For [A],[B,C],[D],[E] that gives suffix A,
		/// middleName B, prefix C, lastName D and firstName E.
		/// </summary>
		public static bool TryParseName(string[][] parts, out ContactName name)
		{
			var lastName = string.Empty;
			var firstName = string.Empty;
			var middleName = string.Empty;
			var prefix = string.Empty;
			var suffix = string.Empty;
			var i = 0;
			if (parts.Length > i) {
				suffix = string.Join(" ", parts[i++]);
			}
			if (parts.Length > i) {
				if (parts.Length > 4) {
					middleName = string.Join(" ", parts[i++]);
					prefix = string.Join(" ", parts[i++]);
				}
				else {
					var array = parts[i++];
					middleName = array[0];
					if (array.Length > 1) {
						prefix = string.Join(" ", array, 1, array.Length - 1);
					}
				}
			}
			if (parts.Length > i) {
				lastName = string.Join(" ", parts[i++]);
			}
			if (parts.Length > i) {
				firstName = string.Join(" ", parts[i]);
			}
			// The display name is middleName and suffix joined by a space and trimmed, so the
			// example above gives "B A", and an empty middle name leaves just the suffix.
			var displayName = middleName + " " + suffix;
			// An empty component array is the only case that returns false, and it leaves name
			// null.
			if (parts.Length > 0) {
				name = new ContactName(lastName, middleName, prefix, suffix, firstName, displayName.Trim(), string.Empty, string.Empty, string.Empty);
				return true;
			}
			else {
				name = null;
				return false;
			}
		}
	}

	#endregion public static class ContactConvert

	#region ContactAddress

	public sealed class ContactAddress : IContactAddress
	{
		/// <summary>
		/// Every string argument must be non-null, and the setters below keep the same rule; empty
		/// strings are allowed.
		/// </summary>
		public ContactAddress(string mailingName, string street, string city, string county, string country, string zip, string purpose, string description, string geo, bool isPrimary)
		{
			if (mailingName == null) {
				throw new ArgumentNullException("mailingName");
			}
			if (street == null) {
				throw new ArgumentNullException("street");
			}
			if (city == null) {
				throw new ArgumentNullException("city");
			}
			if (county == null) {
				throw new ArgumentNullException("county");
			}
			if (country == null) {
				throw new ArgumentNullException("country");
			}
			if (zip == null) {
				throw new ArgumentNullException("zip");
			}
			if (purpose == null) {
				throw new ArgumentNullException("purpose");
			}
			if (description == null) {
				throw new ArgumentNullException("description");
			}
			if (geo == null) {
				throw new ArgumentNullException("geo");
			}
			this.mailingName = mailingName;
			this.street = street;
			this.city = city;
			this.county = county;
			this.country = country;
			this.zip = zip;
			this.purpose = purpose;
			this.description = description;
			this.geo = geo;
			this.isPrimary = isPrimary;
		}

		public ContactAddress(IContactAddress item)
			: this(item.MailingName, item.Street, item.City, item.County, item.Country, item.Zip, item.Purpose, item.Description, item.GEO, item.IsPrimary)
		{
		}

		/// <summary>
		/// Returns true for any non-null text. The whole text becomes the street and every other
		/// field is empty, so GetAddresses keeps each LABEL it reads.
		/// </summary>
		public static bool TryParse(string text, out ContactAddress address)
		{
			address = new ContactAddress(string.Empty, text, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);
			return true;
		}

		public string MailingName
		{
			get
			{
				return this.mailingName;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.mailingName = value;
			}
		}

		public string Street
		{
			get
			{
				return this.street;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.street = value;
			}
		}

		public string City
		{
			get
			{
				return this.city;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.city = value;
			}
		}

		public string County
		{
			get
			{
				return this.county;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.county = value;
			}
		}


		public string Country
		{
			get
			{
				return this.country;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.country = value;
			}
		}

		public string Zip
		{
			get
			{
				return this.zip;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.zip = value;
			}
		}

		public string Purpose
		{
			get
			{
				return this.purpose;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.purpose = value;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.description = value;
			}
		}

		public string GEO
		{
			get
			{
				return this.geo;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.geo = value;
			}
		}

		public bool IsPrimary
		{
			get
			{
				return this.isPrimary;
			}
			set
			{
				this.isPrimary = value;
			}
		}

		/// <summary>
		/// IsPrimary is not considered, so an address holding only a purpose such as HOME_1 does
		/// not count as empty.
		/// </summary>
		public bool IsEmpty()
		{
			return string.IsNullOrEmpty(this.MailingName) && string.IsNullOrEmpty(this.Street) && string.IsNullOrEmpty(this.City)
				&& string.IsNullOrEmpty(this.County) && string.IsNullOrEmpty(this.Country) && string.IsNullOrEmpty(this.Zip)
				&& string.IsNullOrEmpty(this.Purpose) && string.IsNullOrEmpty(this.Description) && string.IsNullOrEmpty(this.GEO);
		}

		/// <summary>
		/// Lists the non-empty fields among mailing name, street, city, county, country and zip, in
		/// that order, one per line, each ending in a newline. Purpose, description and GEO are
		/// left out, and an address with none of these six fields gives an empty string.
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			if (!string.IsNullOrEmpty(this.mailingName)) {
				builder.AppendLine(this.mailingName);
			}
			if (!string.IsNullOrEmpty(this.street)) {
				builder.AppendLine(this.street);
			}
			if (!string.IsNullOrEmpty(this.city)) {
				builder.AppendLine(this.city);
			}
			if (!string.IsNullOrEmpty(this.county)) {
				builder.AppendLine(this.county);
			}
			if (!string.IsNullOrEmpty(this.country)) {
				builder.AppendLine(this.country);
			}
			if (!string.IsNullOrEmpty(this.zip)) {
				builder.AppendLine(this.zip);
			}
			return builder.ToString();
		}

		#region data members

		private string mailingName;
		private string street;
		private string city;
		private string county;
		private string country;
		private string zip;
		private string purpose;
		private string description;
		private string geo;
		private bool isPrimary;

		#endregion data members
	}

	#endregion ContactAddress
}
