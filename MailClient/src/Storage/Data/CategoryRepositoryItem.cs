using System;

namespace MailClient.Storage.Data
{
	public class CategoryRepositoryItem : RepositoryItem, ICategoryRepositoryItem
	{
		protected CategoryObjectFlags flags;
		protected string name;
		protected string fixedName;
		protected MailClient.UI.Themes.ColorPreset colorPreset;
		protected int priority;

		public CategoryRepositoryItem(ulong oid, 
			CategoryObjectFlags flags, 
			string name, 
			string fixedName, 
			MailClient.UI.Themes.ColorPreset colorPreset, 
			int priority)
			: base(oid)
		{
			this.flags = flags;
			this.name = name;
			this.fixedName = fixedName;
			this.colorPreset = colorPreset;
			this.priority = priority;
		}

		/// <summary>
		/// Creates an item without a stored identity; the identifier passed to the base is 0.
		/// </summary>
		public CategoryRepositoryItem(CategoryObjectFlags flags, 
			string name, 
			string fixedName, 
			MailClient.UI.Themes.ColorPreset colorPreset, 
			int priority)
			: this(0, flags, name, fixedName, colorPreset, priority)
		{
		}

		public virtual CategoryObjectFlags Flags
		{
			get { return this.flags; }
			set { this.flags = value; }
		}

		public virtual string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
		
		public virtual string FixedName
		{
			get { return this.fixedName; }
		}
		
		public virtual MailClient.UI.Themes.ColorPreset ColorPreset
		{
			get { return this.colorPreset; }
			set { this.colorPreset = value; }
		}
		
		public virtual int Priority
		{
			get { return this.priority; }
			set { this.priority = value; }
		}
		
		public override IRepositoryItem Copy()
		{
			// The copy gets identifier 0, so it has no stored identity of its own.
			return new CategoryRepositoryItem(0,this.flags,this.name,this.fixedName,this.colorPreset,this.priority);
		}
    }
}
