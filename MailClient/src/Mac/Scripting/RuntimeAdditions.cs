/*
 * Factory helpers that build Cocoa object specifier instances by raw runtime calls and return
 * their handles. Each looks up the Cocoa class whose name matches its own C# class name through
 * nameof, allocates an instance with class_createInstance, and sends the designated initializer
 * with the container's class description, the container's specifier, the key and one kind-specific
 * value. The initialized object is then autoreleased, so callers get a handle they do not own. In
 * EMFObjects.cs the element classes return NSIndexSpecifier handles from CreateObjectSpecifier.
 */
using System;
using MacApi;
using ObjCRuntime;
using Foundation;

namespace MailClient.Mac.Scripting
{
	public class NSUniqueIDSpecifier
	{
		/// <summary>
		/// The selector handle is looked up once per class and reused on every Create call.
		/// </summary>
		static readonly IntPtr selAutorelease = Selector.GetHandle("autorelease");

		public static IntPtr Create(IntPtr containerClassDescription, IntPtr containerSpecifier, NSString key, NSObject uniqueID)
		{
			// Allocating with zero extra bytes is the runtime form of alloc; the init message must
			// follow before the object is used.
			var allocNSUniqueIDSpecifier = LibObjc.class_createInstance(LibObjc.objc_lookUpClass(nameof(NSUniqueIDSpecifier)), 0);
			var initWithContainerClassDescription_containerSpecifier_key_uniqueID = Selector.GetHandle("initWithContainerClassDescription:containerSpecifier:key:uniqueID:");
			var id = LibObjc.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr(allocNSUniqueIDSpecifier, initWithContainerClassDescription_containerSpecifier_key_uniqueID, containerClassDescription, containerSpecifier, key.Handle, uniqueID.Handle);
			// Autorelease balances the allocation, so the handle stays valid until the current
			// autorelease pool drains and the caller need not release it.
			return LibObjc.IntPtr_objc_msgSend(id, selAutorelease);
		}
	}

	public class NSIndexSpecifier
	{
		static readonly IntPtr selAutorelease = Selector.GetHandle("autorelease");

		public static IntPtr Create(IntPtr containerClassDescription, IntPtr containerSpecifier, NSString key, int index)
		{
			var allocNSIndexSpecifier = LibObjc.class_createInstance(LibObjc.objc_lookUpClass(nameof(NSIndexSpecifier)), 0);
			var initWithContainerClassDescription_containerSpecifier_key_index = Selector.GetHandle("initWithContainerClassDescription:containerSpecifier:key:index:");
			// The index is passed as an IntPtr because the send overload takes pointer-sized
			// arguments; index 2 travels as IntPtr(2).
			var id = LibObjc.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr(allocNSIndexSpecifier, initWithContainerClassDescription_containerSpecifier_key_index, containerClassDescription, containerSpecifier, key.Handle, new IntPtr(index));
			return LibObjc.IntPtr_objc_msgSend(id, selAutorelease);
		}
	}

	public class NSNameSpecifier
	{
		static readonly IntPtr selAutorelease = Selector.GetHandle("autorelease");

		public static IntPtr Create(IntPtr containerClassDescription, IntPtr containerSpecifier, NSString key, NSString name)
		{
			var alloc = LibObjc.class_createInstance(LibObjc.objc_lookUpClass(nameof(NSNameSpecifier)), 0);
			var init = Selector.GetHandle("initWithContainerClassDescription:containerSpecifier:key:name:");
			// The last argument is the element's name string, identifying the element by name
			// within the key.
			var id = LibObjc.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr(alloc, init, containerClassDescription, containerSpecifier, key.Handle, name.Handle);
			return LibObjc.IntPtr_objc_msgSend(id, selAutorelease);
		}
	}

	public class NSPropertySpecifier
	{
		static readonly IntPtr selAutorelease = Selector.GetHandle("autorelease");

		public static IntPtr Create(IntPtr containerClassDescription, IntPtr containerSpecifier, NSString key)
		{
			var alloc = LibObjc.class_createInstance(LibObjc.objc_lookUpClass(nameof(NSPropertySpecifier)), 0);
			var init = Selector.GetHandle("initWithContainerClassDescription:containerSpecifier:key:");
			// A property specifier needs no fourth value, so the three-argument send overload is
			// used.
			var id = LibObjc.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(alloc, init, containerClassDescription, containerSpecifier, key.Handle);
			return LibObjc.IntPtr_objc_msgSend(id, selAutorelease);
		}
	}
}
