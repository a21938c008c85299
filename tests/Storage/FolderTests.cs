/*
 * Checks that changes to the local account's folder tree are stored in the profile and survive a
 * restart. Each test makes a new profile and runs two steps in separate application domains. The
 * first step changes the tree. The second starts fresh on the same files and sees only what was
 * written to disk. The second test checks that renaming a folder with an underscore in its name
 * leaves alone its siblings whose names differ only in case or in the character at the underscore.
 */
using System.Linq;
using MailClient.Storage.Application;
using Xunit;

namespace MailClient.Tests.Storage
{
    public class FolderTests
    {
        [Fact]
        public void FoldersAreCreatedRenamedMovedAndDeletedAndSurviveReopening()
        {
            string profile = ProfileDomain.NewProfile();
            // ChangeTree and CheckTree run in different domains, so CheckTree cannot pass on
            // folder objects still held in memory.
            ProfileDomain.Run(profile, ChangeTree);
            ProfileDomain.Run(profile, CheckTree);
        }

        private static void ChangeTree()
        {
            Assert.Equal("", Folder.TopFolder.Path);
            Folder root = Local.Root;

            Folder work = root.CreateFolder(new Folder(FolderType.Mail, "Work"));
            Folder old = root.CreateFolder(new Folder(FolderType.Mail, "Old"));
            Folder projects = work.CreateFolder(new Folder(FolderType.Mail, "Projects"));
            // A child's path is its parent's path, then "/", then its name.
            Assert.Equal(root.Path + "/Work/Projects", projects.Path);
            // Same, not Equal: a lookup by path must return the very instance CreateFolder
            // returned.
            Assert.Same(projects, Local.Get("Work/Projects"));

            work.Name = "Job";
            // Renaming a parent must carry its new name into the paths of folders below it.
            Assert.Equal(root.Path + "/Job/Projects", projects.Path);

            projects.Move(old);
            Assert.Equal(root.Path + "/Old/Projects", projects.Path);

            // Job is empty here, because Projects was moved out of it before the delete.
            Local.Get("Job").Delete();
            Assert.Null(Local.Get("Job"));
        }

        private static void CheckTree()
        {
            // After reopening, Old is the only folder left under the root, so the delete of Job
            // was stored.
            Assert.Equal(new[] { "Old" }, Local.Root.Subfolders.Select(f => f.Name).ToArray());
            Folder projects = Local.Get("Old/Projects");
            Assert.NotNull(projects);
            Assert.Equal(FolderType.Mail, projects.Type);
            Assert.Null(Local.Get("Job"));
        }

        [Fact]
        public void RenamingAFolderWithAnUnderscoreLeavesSimilarFoldersAlone()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, RenameUnderscored);
            ProfileDomain.Run(profile, CheckUnderscored);
        }

        private static void RenameUnderscored()
        {
            Folder root = Local.Root;
            Folder underscored = root.CreateFolder(new Folder(FolderType.Mail, "A_B"));
            root.CreateFolder(new Folder(FolderType.Mail, "a_b"));
            // "a_b" differs from "A_B" only in case, and "AxB" only where the underscore stands.
            // AxB has a child D, so a wrong path rewrite would show up in D's path.
            Folder other = root.CreateFolder(new Folder(FolderType.Mail, "AxB")).CreateFolder(new Folder(FolderType.Mail, "D"));

            underscored.Name = "Q";
            // Renaming to Q and back to A_B touches the stored paths twice.
            underscored.Name = "A_B";

            Assert.Equal(root.Path + "/AxB/D", other.Path);
        }

        private static void CheckUnderscored()
        {
            // An ordinal sort keeps the order independent of culture and storage order: '_' (0x5F)
            // comes before 'x' (0x78), and 'a' (0x61) comes after 'A', giving A_B, AxB, a_b.
            Assert.Equal(new[] { "A_B", "AxB", "a_b" }, Local.Root.Subfolders.Select(f => f.Name).OrderBy(n => n, System.StringComparer.Ordinal).ToArray());
            Assert.NotNull(Local.Get("AxB/D"));
        }
    }
}
