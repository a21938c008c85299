/*
 * Bit-flag switches for application features, combinable in one 64-bit value and tested with
 * bitwise AND or HasFlag.
 */
using System;

namespace MailClient
{
	[Flags]
	public enum ApplicationFeatures : long
	{
		LicenseMenuItem = 1u,
		ShowTeamChatInLeftSpine = 2u,
		ShowFileSyncInLeftSpine = 4u,
		EmTermsOfUsePrivacyPolicy = 8u,
		EmSignature = 0x10u,
		EmExtendedDocumentation = 0x20u,
		EmOpenForum = 0x40u,
		EmBuyPRO = 0x80u,
		InjectWelcomeMail = 0x100u,
		ShowInviteFriendMenuItem = 0x200u,
		TranslationsSupport = 0x400u,
		KeybookSupport = 0x800u,
		ShowStickers = 0x1000u,
		DownloadInviteFriendDialogFromServer = 0x2000u,
		AI = 0x4000u,
		QuickActions = 0x8000u,
		SendUpdateRequestEveryDay = 0x10000u,
		UsePrimarilyColorOfCalendar = 0x20000u,
		/// <summary>
		/// Still holds bit 0x40000, so that bit stays reserved and no later member shifts.
		/// </summary>
		[Obsolete("Tracking has been removed")]
		EnableTracking = 0x40000u,
		Chat = 0x80000u,
		ExplicitProviderBrandMatch = 0x100000u,
		HideHelpAndContent = 0x200000u,
		ShowUpdateLoggingOptionInSettings = 0x400000u,
		ShowCheckForUpdateMenuItem = 0x800000u,
		EmActivateNotification = 0x1000000u,
		EmDownloadHolidays = 0x2000000u,
		SpellCheckerDownloadMore = 0x4000000u,
		EmUpdateManager = 0x8000000u,
		FolderColors = 0x10000000u,
		EmailCategorization = 0x20000000u,
		Weather = 0x40000000u,
		Classification = 0x80000000u,
		/// <summary>
		/// Bit 32 exceeds uint range, hence long literals here and below.
		/// </summary>
		DataAccounts = 0x100000000L,
		EmSync = 0x200000000L
	}
}
