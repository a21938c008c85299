/*
 * Category record with a name, a get-only FixedName, flags, a color preset and an integer
 * priority.
 */
using System;
using MailClient.UI.Themes;

namespace MailClient.Storage.Data
{
	public interface ICategoryRepositoryItem : IRepositoryItem
	{
		CategoryObjectFlags Flags { get; set; }

		string Name { get; set; }

		string FixedName { get; }

		ColorPreset ColorPreset { get; set; }

		int Priority { get; set; }
	}
}
