/*
 * Finds resource-bearing code in the MailClient assembly by reflection and checks that it loads.
 * Typed resource classes are recognised by the generator's tool name, and each of their static
 * properties is read. Each embedded .resources file is enumerated, and its image list streams are
 * rebuilt into image lists. Each concrete form or control whose own InitializeComponent constructs
 * a ComponentResourceManager is created and shown. Failures are collected and asserted empty at
 * the end, so one run reports them all; for controls, IsResourceFault splits exceptions into
 * resource faults, which fail the test, and other faults, which are only logged.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

namespace MailClient.Tests.Resources
{
    /// <summary>
    /// Every resource class and every form or control of the MailClient assembly that is compiled loads its
    /// embedded resources. New classes are picked up by reflection as they come into the build.
    /// </summary>
    public class ResourcesTests
    {
        /// <summary>
        /// Loaded by simple name once for the class, so all three tests scan the same assembly.
        /// </summary>
        static readonly Assembly App = Assembly.Load("MailClient");
        readonly ITestOutputHelper output;

        public ResourcesTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>
        /// Only classes marked with GeneratedCodeAttribute from the strongly typed resource
        /// generator count; a hand-written class of the same shape is skipped.
        /// </summary>
        static bool IsResourceClass(Type t) =>
            t.GetCustomAttributes<GeneratedCodeAttribute>().Any(a => a.Tool == "System.Resources.Tools.StronglyTypedResourceBuilder");

        [Fact]
        public void EveryTypedResourceReturnsItsValue()
        {
            var failures = new List<string>();
            int count = 0;
            foreach (Type type in App.GetTypes().Where(IsResourceClass))
            {
                // Non-public properties are included because generated resource properties need
                // not be public.
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    // These two are the class's own plumbing, not resource entries.
                    if (property.Name == "ResourceManager" || property.Name == "Culture")
                        continue;
                    if (type.FullName == "MailClient.Licensing.Keys")
                    {
                        // The licence keys are never shipped: looking one up must keep failing.
                        var e = Assert.Throws<TargetInvocationException>(() => property.GetValue(null));
                        // A getter called through reflection wraps its exception in
                        // TargetInvocationException, so the missing resource shows as the inner
                        // exception.
                        Assert.IsType<MissingManifestResourceException>(e.InnerException);
                        continue;
                    }
                    count++;
                    try
                    {
                        // A resource that exists but reads back null is a failure as well.
                        if (property.GetValue(null) == null)
                            failures.Add($"{type.FullName}.{property.Name}: no value");
                    }
                    catch (TargetInvocationException e)
                    {
                        // Recording the failure and going on lets a single run list every broken
                        // property.
                        failures.Add($"{type.FullName}.{property.Name}: {e.InnerException.GetType().Name} {e.InnerException.Message}");
                    }
                }
            }
            output.WriteLine($"{count} typed resources read");
            // The lower bound keeps the test from passing with nothing checked, as it would if
            // IsResourceClass stopped matching.
            Assert.True(count > 1000, $"only {count} typed resources found");
            Assert.Empty(failures);
        }

        [Fact]
        public void EveryEmbeddedResourceReadsBack()
        {
            // Also covers the forms that do not compile yet: their sizes, images and image list streams
            // must deserialize under Mono.
            var failures = new List<string>();
            foreach (string name in App.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
            {
                // ResourceManager wants the base name, so ".resources" is cut off: "A.B.resources"
                // becomes "A.B".
                var manager = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), App);
                try
                {
                    // Asking for the invariant culture with createIfNotExists and tryParents set
                    // reads the neutral resources embedded in the assembly; enumerating the set
                    // deserializes each value.
                    foreach (System.Collections.DictionaryEntry entry in manager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true))
                    {
                        if (entry.Value is ImageListStreamer stream)
                        {
                            // Assigning the stream to an ImageList makes it decode the images.
                            var list = new ImageList { ImageStream = stream };
                            // The assertion throws inside the try, so the catch below records it
                            // with the other failures instead of ending the loop.
                            Assert.True(list.Images.Count > 0, $"{name} {entry.Key}: empty image list");
                        }
                    }
                }
                catch (Exception e)
                {
                    failures.Add($"{name}: {e.GetType().Name} {e.Message}");
                }
            }
            Assert.Empty(failures);
        }

        [Fact]
        public void EveryFormAndControlWithResourcesOpens()
        {
            // In a domain of its own: a constructor that touches the storage without a profile leaves a
            // failed type initializer behind, which must not reach the tests that follow.
            MailClient.Tests.Storage.ProfileDomain.Run(MailClient.Tests.Storage.ProfileDomain.NewProfile(), OpenEveryFormAndControl);
        }

        static void OpenEveryFormAndControl()
        {
            var failures = new List<string>();
            int opened = 0;
            // Abstract types and open generics cannot be constructed, and ReadsComponentResources
            // keeps only types that load resources in InitializeComponent.
            foreach (Type type in App.GetTypes().Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract
                && !t.ContainsGenericParameters && ReadsComponentResources(t)))
            {
                Control control;
                try
                {
                    // The catch clauses are tried in order: the filtered one takes faults of the
                    // constructor's own logic, and the second takes everything IsResourceFault
                    // accepts.
                    control = Create(type);
                }
                catch (Exception e) when (!IsResourceFault(e))
                {
                    // Faults of the constructor's own logic (settings, accounts not set up) are not resource faults.
                    Console.WriteLine($"{type.FullName}: not created ({Unwrap(e).GetType().Name})");
                    continue;
                }
                catch (Exception e)
                {
                    failures.Add($"{type.FullName}: {Unwrap(e)}");
                    continue;
                }
                try
                {
                    Form form = control as Form;
                    // A control that is not a form is placed on a new form, because only a form
                    // can be shown on its own.
                    Form host = form ?? new Form();
                    if (form == null)
                        host.Controls.Add(control);
                    host.Show();
                    // DoEvents processes the queued messages so that layout and paint run while
                    // the window is up.
                    Application.DoEvents();
                    host.Close();
                    host.Dispose();
                    opened++;
                }
                catch (Exception e) when (IsResourceFault(e))
                {
                    failures.Add($"{type.FullName}: {Unwrap(e)}");
                }
                catch (Exception e)
                {
                    // Console is used here because the method is static and has no
                    // ITestOutputHelper.
                    Console.WriteLine($"{type.FullName}: not shown ({Unwrap(e).GetType().Name})");
                }
            }
            Console.WriteLine($"{opened} forms and controls opened");
            Assert.Empty(failures);
        }

        /// <summary>Whether the type's InitializeComponent creates a ComponentResourceManager (scans its IL for that newobj).</summary>
        static bool ReadsComponentResources(Type type)
        {
            // DeclaredOnly with no parameter types finds only the type's own parameterless
            // InitializeComponent, so a subclass that merely inherits one is skipped.
            MethodInfo init = type.GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            // A missing method or a method without a body gives null, and the type is skipped.
            byte[] il = init?.GetMethodBody()?.GetILAsByteArray();
            if (il == null)
                return false;
            // The bound keeps the four token bytes after the opcode inside the array.
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != 0x73) // newobj
                    continue;
                try
                {
                    // Every 0x73 byte is tried, including one inside another instruction's
                    // operand; a token that does not resolve throws ArgumentException, which is
                    // ignored so the scan goes on.
                    if (type.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1))?.DeclaringType == typeof(System.ComponentModel.ComponentResourceManager))
                        return true;
                }
                catch (ArgumentException)
                {
                }
            }
            return false;
        }

        static Control Create(Type type)
        {
            // The parameterless constructor is preferred; otherwise the one with the fewest
            // parameters is used.
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?? type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).First();
            // Value-type parameters get their default value and all others get null.
            object[] args = ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            return (Control)ctor.Invoke(args);
        }

        /// <summary>
        /// Reflection calls can wrap the thrown exception more than once; the innermost exception
        /// past the TargetInvocationException layers is what gets reported.
        /// </summary>
        static Exception Unwrap(Exception e) => e is TargetInvocationException && e.InnerException != null ? Unwrap(e.InnerException) : e;

        /// <summary>A missing resource shows as MissingManifestResourceException, or as a fault inside InitializeComponent
        /// (a null image list stream, a null size).</summary>
        static bool IsResourceFault(Exception e)
        {
            e = Unwrap(e);
            // A fault whose stack trace passes through InitializeComponent counts as a resource
            // fault, and a null trace is treated as empty.
            return e is MissingManifestResourceException || (e.StackTrace ?? "").Contains("InitializeComponent");
        }
    }
}
