/*
 * Extension helpers that send Objective-C messages straight through objc_msgSend to reach Cocoa
 * scripting values: class descriptions, object specifiers, text paragraphs and a script command's
 * evaluated arguments. They also gather text attachments from a text storage and write a file
 * wrapper's contents into the temp directory. GetClassDescription falls back to
 * GetClassDescriptionForClassHandle, and GetDirectArgument builds on GetEvaluatedArguments. The
 * scripting model objects use these helpers to build object specifiers and to read command
 * arguments.
 */
using System;
using Foundation;
using ObjCRuntime;
using MacApi;
using System.IO;
using AppKit;

namespace MailClient.Mac.Scripting
{
	// Convenience wrappers for client code to use
	public static class AEExtensions
	{
		public static IntPtr GetClassDescriptionForClassHandle(this NSObject o)
		{
			// Asks the NSScriptClassDescription class for the description registered for the
			// receiver's Objective-C class, looked up by its class handle rather than by asking
			// the instance.
			var classClass = LibObjc.objc_getClass("NSScriptClassDescription");
			var classDescriptionSelector = LibObjc.sel_registerName("classDescriptionForClass:");
			return LibObjc.IntPtr_objc_msgSend_IntPtr(classClass, classDescriptionSelector, o.ClassHandle);
		}

		[Export("classDescription")]
		public static IntPtr GetClassDescription(this NSObject o)
		{
			var classDescriptionSelector = Selector.GetHandle("classDescription");
			var result = LibObjc.IntPtr_objc_msgSend(o.Handle, classDescriptionSelector);
			// A zero pointer means the instance gave no class description of its own, so the
			// class-level lookup is tried instead.
			if (result != IntPtr.Zero)
			{
				return result;
			}
			return o.GetClassDescriptionForClassHandle();
		}

		public static IntPtr GetObjectSpecifier(this NSObject o)
		{
			var objectSpecifierSelector = Selector.GetHandle("objectSpecifier");
			return LibObjc.IntPtr_objc_msgSend(o.Handle, objectSpecifierSelector);
		}

		public static NSArray<NSTextStorage> GetParagraphs(this NSTextStorage storage)
		{
			var paragraphSelector = Selector.GetHandle("paragraphs");
			// A null wrap of the paragraphs result becomes an empty array, so callers can
			// enumerate without a null check.
			return Runtime.GetNSObject<NSArray<NSTextStorage>>(LibObjc.IntPtr_objc_msgSend(storage.Handle, paragraphSelector)) ?? new NSArray<NSTextStorage>();
		}

		public static NSDictionary GetEvaluatedArguments(this NSScriptCommand self)
		{
			var argumentSelector = Selector.GetHandle("evaluatedArguments");
			var ptr = LibObjc.IntPtr_objc_msgSend(self.Handle, argumentSelector);
			// The as cast yields null both for a zero pointer and for a result that is not a
			// dictionary.
			return Runtime.GetNSObject(ptr) as NSDictionary;
		}

		public static NSObject GetDirectArgument(this NSScriptCommand self)
		{
			var arguments = self.GetEvaluatedArguments();
			// A command with no evaluated arguments has no direct argument either.
			if (arguments == null)
			{
				return null;
			}
			return arguments[NSString.FromObject("")]; // Direct arguments are passed with empty string key name
		}

		public static NSTextAttachment[] GetAllAttachments(this NSTextStorage storage)
		{
			// Collect attachments by enumerating all attributes
			var attachments = new System.Collections.Generic.List<NSTextAttachment>();
			// The range spans the whole text, so every attribute run is visited in text order.
			var range = new NSRange(0, (int) storage.Length);

			storage.EnumerateAttributes(range, NSAttributedStringEnumeration.None, (NSDictionary attrs, NSRange r, ref bool _) =>
			{
				// NSAttachment is the AppKit attribute key for text attachments; runs without it,
				// or holding some other object type, are skipped.
				if (attrs.TryGetValue(NSString.FromObject("NSAttachment"), out var attachment))
				{
					if (attachment is NSTextAttachment textAttachment)
					{
						attachments.Add(textAttachment);
					}
				}
			});

			return attachments.ToArray();
		}

		public static string SaveToTemporaryFile(this NSFileWrapper wrapper)
		{
			// Returns null when there is no preferred filename, no regular-file contents, or the
			// write fails; otherwise returns the written path, e.g. "photo.png" becomes the temp
			// path plus photo.png.
			var name = wrapper.PreferredFilename;
			if (name != null)
			{
				var data = wrapper.GetRegularFileContents();
				if (data != null)
				{
					var destination = Path.Combine(Path.GetTempPath(), name);
					if (data.Save(destination, default(NSDataWritingOptions), out _))
					{
						return destination;
					}
				}
			}
			return null;
		}
	}
}
