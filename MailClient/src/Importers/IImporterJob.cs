/*
 * Import job contract: a Name and a handler whose signature matches BackgroundWorker's DoWork
 * event.
 */
namespace MailClient.Importers {
    using System.ComponentModel;

    public interface IImporterJob {
        void ImportDataWorker(object sender, DoWorkEventArgs e);

        string Name { get; }
    }
}
