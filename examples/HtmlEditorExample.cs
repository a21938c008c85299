using System;
using System.Resources;
using Microsoft.ConsultingServices.HtmlEditor;

namespace Examples
{
    /// <summary>
    /// Puts a plain text into the editor as HTML, reads its text back, and shows two of the
    /// editor's strings from its embedded resources.
    /// </summary>
    internal static class HtmlEditorExample
    {
        public static void Run()
        {
            using (HtmlEditorControl editor = new HtmlEditorControl())
            {
                editor.InnerHtml = HtmlEditorControl.TextToHtml("Dear Ann,\r\nthe <draft> is attached & ready.");
                Console.WriteLine("html: " + editor.InnerHtml);
                Console.WriteLine("text: " + editor.InnerText);
            }
            ResourceManager resources = new ResourceManager("Microsoft.ConsultingServices.Resources.htmleditorcontrol_base", typeof(HtmlEditorControl).Assembly);
            Console.WriteLine("menu: " + resources.GetString("EditHtml"));
            Console.WriteLine("message: " + string.Format(resources.GetString("AllOccurrencesHaveBeen"), 3));
        }
    }
}
