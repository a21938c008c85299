/*
 * Loads the HtmlEditorControl assembly by name and reads two strings from its base resource set by
 * key, checking that the embedded resources resolve to their English text.
 */
using System.Reflection;
using System.Resources;
using Xunit;

namespace MailClient.Tests.HtmlEditor
{
    public class HtmlEditorResourcesTests
    {
        [Fact]
        public void EditorStringsLoadFromTheEmbeddedResources()
        {
            Assembly assembly = Assembly.Load("HtmlEditorControl");
            ResourceManager resources = new ResourceManager("Microsoft.ConsultingServices.Resources.htmleditorcontrol_base", assembly);
            Assert.Equal("Edit HTML", resources.GetString("EditHtml"));
            Assert.Equal("{0} occurrences have been replaced.", resources.GetString("AllOccurrencesHaveBeen"));
        }
    }
}
