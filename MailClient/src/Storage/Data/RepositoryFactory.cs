/*
 * Hands out one shared instance per storage area (folders, mail, events, tasks, contacts, IM
 * messages, time zones, attachments, certificates, security profiles, privacy lists, categories).
 * Each instance is created on first request by its property getter and kept in a static field.
 * Every field has its own lock object, so creating or releasing one repository never waits on
 * another. All instances receive the same static Compactor, which is created once with the type
 * and is left alone by Unload. Unload disposes and clears every cached instance, and any later
 * property access builds a fresh one, so normal use can resume after Unload without extra setup.
 */
namespace MailClient.Storage.Data
{
    using MailClient.Storage.Data.SQLite;

    /// <summary>
    /// Фабрика хранилищ.
    /// </summary>
    public class RepositoryFactory
    {
        /// <summary>
        /// Компрессор базы данных.
        /// </summary>
        private static Compactor compactor = new Compactor();

        /// <summary>
        /// Хранилище папок.
        /// </summary>
        private static IFolderRepository folderRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища папок.
        /// </summary>
        private static object folderRepositoryLock = new object();

        /// <summary>
        /// Хранилище сообщений.
        /// </summary>
        private static IMailRepository mailRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища сообщений.
        /// </summary>
        private static object mailRepositoryLock = new object();

        /// <summary>
        /// Хранилище событий.
        /// </summary>
        private static IScheduleRepository eventRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища событий.
        /// </summary>
        private static object eventRepositoryLock = new object();

        /// <summary>
        /// Хранилище задач.
        /// </summary>
        private static IScheduleRepository taskRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища задач.
        /// </summary>
        private static object taskRepositoryLock = new object();

        /// <summary>
        /// Хранилище контактов.
        /// </summary>
        private static IContactRepository contactRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища контактов.
        /// </summary>
        private static object contactRepositoryLock = new object();

        /// <summary>
        /// Хранилище IM сообщений.
        /// </summary>
        private static IIMMessageRepository imMessageRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища IM сообщений.
        /// </summary>
        private static object imMessageRepositoryLock = new object();

        /// <summary>
        /// Хранилище часовых поясов.
        /// </summary>
        private static ITimeZoneRepository timeZoneRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища часовых поясов.
        /// </summary>
        private static object timeZoneRepositoryLock = new object();

        /// <summary>
        /// Хранилище вложений.
        /// </summary>
        private static IAttachmentRepository attachmentRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища вложений.
        /// </summary>
        private static object attachmentRepositoryLock = new object();

        /// <summary>
        /// Хранилище сертификатов.
        /// </summary>
        private static ICertificateRepository certificateRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища сертификатов.
        /// </summary>
        private static object certificateRepositoryLock = new object();

        /// <summary>
        /// Хранилище профилей безопасности.
        /// </summary>
        private static ISecurityProfileRepository securityProfileRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища профилей безопасности.
        /// </summary>
        private static object securityProfileRepositoryLock = new object();

        /// <summary>
        /// Хранилище списков сброса контактов из IM Roster.
        /// </summary>
        private static IPrivacyListRepository privacyListRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища списков сброса контактов из IM Roster.
        /// </summary>
        private static object privacyListRepositoryLock = new object();

        /// <summary>
        /// Хранилище категорий.
        /// </summary>
        private static ICategoryRepository categoryRepository;

        /// <summary>
        /// Синхронизация доступа к созданию hранилища категорий.
        /// </summary>
        private static object categoryRepositoryLock = new object();

        /// <summary>
        /// Выгружает все хранилища из памяти.
        /// </summary>
        public static void Unload()
        {
            // Each repository is released under the same lock its getter uses. A getter running at
            // the same time either returns the old instance before this block starts, or waits and
            // builds a new one after the field is cleared. It never hands out an instance while
            // that instance is inside Dispose.
            lock (folderRepositoryLock)
            {
                // A repository that was never requested is still null here, so Dispose is skipped.
                // A second Unload call finds every field null and only takes and releases the
                // locks.
                if (folderRepository != null)
                {
                    // If Dispose throws, the exception leaves Unload at this point. The field
                    // keeps the disposed reference, and the repositories after this one are
                    // neither disposed nor cleared.
                    folderRepository.Dispose();
                }
                // Clearing the field makes the next FolderRepository access create a new
                // DbFolderRepository instead of returning the disposed one.
                folderRepository = null;
            }
            
            // The blocks run one after another, and each releases its lock before the next one
            // takes its own, so the factory is never locked as a whole. A getter for folders may
            // already have built a new folder repository while the mail repository is still being
            // released.
            lock(mailRepositoryLock)
            {
                if (mailRepository != null)
                {
                    mailRepository.Dispose();
                }
                mailRepository = null;
            }

            // Events and tasks share the IScheduleRepository interface, but they are separate
            // instances with separate locks, so each is released in its own block.
            lock(eventRepositoryLock)
            {
                if (eventRepository != null)
                {
                    eventRepository.Dispose();
                }
                eventRepository = null;
            }
            
            lock(taskRepositoryLock)
            {
                if (taskRepository != null)
                {
                    taskRepository.Dispose();
                }
                taskRepository = null;
            }
            
            lock(contactRepositoryLock)
            {
                // Same rule as the other blocks: dispose if present, then clear, all under the
                // contact lock.
                if (contactRepository != null) { contactRepository.Dispose();}
                contactRepository = null;
            }
            
            lock(imMessageRepositoryLock)
            {
                if (imMessageRepository != null)
                {
                    imMessageRepository.Dispose();
                }
                imMessageRepository = null;
            }
            
            lock(timeZoneRepositoryLock)
            {
                if (timeZoneRepository != null)
                {
                    timeZoneRepository.Dispose();
                }
                timeZoneRepository = null;
            }
            
            lock(attachmentRepositoryLock)
            {
                if (attachmentRepository != null)
                {
                    attachmentRepository.Dispose();
                }
                attachmentRepository = null;
            }
            
            lock(certificateRepositoryLock)
            {
                if (certificateRepository != null)
                {
                    certificateRepository.Dispose();
                }
                certificateRepository = null;
            }
            
            lock(securityProfileRepositoryLock)
            {
                if (securityProfileRepository != null)
                {
                    securityProfileRepository.Dispose();
                }
                securityProfileRepository = null;
            }
            
            lock(privacyListRepositoryLock)
            {
                if (privacyListRepository != null)
                {
                    privacyListRepository.Dispose();
                }
                privacyListRepository = null;
            }
            
            // Categories are the last block. When Unload returns without an exception, every
            // cached field is null, and the shared compactor is still there for the instances
            // created later.
            lock(categoryRepositoryLock)
            {
                if (categoryRepository != null)
                {
                    categoryRepository.Dispose();
                }
                categoryRepository = null;
            }
        }

        /// <summary>
        /// Хранилище папок.
        /// </summary>
        public static IFolderRepository FolderRepository
        {
            // Creates the folder repository on demand. The first caller builds a
            // DbFolderRepository with the shared compactor and stores it, and every later caller
            // gets that same instance until Unload clears the field.
            get
            {
                // The null check and the assignment happen under one lock, so two threads asking
                // at the same moment get one instance. Without the lock, both could see null and
                // each build its own repository.
                lock (folderRepositoryLock)
                {
                    // If the DbFolderRepository constructor throws, the assignment never happens,
                    // the field stays null, and the next access tries again.
                    if (folderRepository != null)
                        return folderRepository;
                    else
                        return folderRepository = new DbFolderRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище сообщений.
        /// </summary>
        public static IMailRepository MailRepository
        {
            get
            {
                // Same pattern as FolderRepository, but guarded only by the mail lock, so a caller
                // waiting for the mail repository does not hold up callers of other repositories.
                lock (mailRepositoryLock)
                {
                    if (mailRepository != null)
                        return mailRepository;
                    else
                        return mailRepository = new DbMailRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище событий.
        /// </summary>
        public static IScheduleRepository EventRepository
        {
            get
            {
                // Creation happens inside the lock, so a slow DbEventRepository constructor makes
                // concurrent event callers wait rather than build a second instance.
                lock (eventRepositoryLock)
                {
                    if (eventRepository != null)
                        return eventRepository;
                    else
                        return eventRepository = new DbEventRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище задач.
        /// </summary>
        public static IScheduleRepository TaskRepository
        {
            // Uses its own field and lock, separate from the event repository, even though both
            // are IScheduleRepository, so asking for one never returns the other.
            get
            {
                lock (taskRepositoryLock)
                {
                    if (taskRepository != null)
                        return taskRepository;
                    else
                        return taskRepository = new DbTaskRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище контактов.
        /// </summary>
        public static IContactRepository ContactRepository
        {
            get
            {
                // After Unload, the first access here builds a new DbContactRepository. Callers
                // that kept the earlier reference still hold the disposed object.
                lock (contactRepositoryLock)
                {
                    if (contactRepository != null)
                        return contactRepository;
                    else
                        return contactRepository = new DbContactRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище IM сообщений.
        /// </summary>
        public static IIMMessageRepository IMMessageRepository
        {
            get
            {
                lock (imMessageRepositoryLock)
                {
                    // A non-null field is returned as is, so every caller between two Unload calls
                    // shares one DbIMMessageRepository.
                    if (imMessageRepository != null)
                        return imMessageRepository;
                    else
                        return imMessageRepository = new DbIMMessageRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище часовых поясов.
        /// </summary>
        public static ITimeZoneRepository TimeZoneRepository
        {
            get
            {
                lock (timeZoneRepositoryLock)
                {
                    if (timeZoneRepository != null)
                        return timeZoneRepository;
                    else
                        return timeZoneRepository = new DbTimeZoneRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище вложений.
        /// </summary>
        public static IAttachmentRepository AttachmentRepository
        {
            get
            {
                // Every getter passes the same compactor object, so all repositories, including
                // those rebuilt after Unload, share one Compactor instance.
                lock (attachmentRepositoryLock)
                {
                    if (attachmentRepository != null)
                        return attachmentRepository;
                    else
                        return attachmentRepository = new DbAttachmentRepository(compactor);
                }
            }
        }

        /// <summary>
        /// Хранилище сертификатов.
        /// </summary>
        public static ICertificateRepository CertificateRepository
        {
            get
            {
                // The same lazy creation under the certificate lock. The instance stays cached
                // until Unload disposes it.
                lock (certificateRepositoryLock)
                {
                    if (certificateRepository != null)
                        return certificateRepository;
                    else
                        return certificateRepository = new DbCertificateRepository(compactor);
                }
            }

        }

        /// <summary>
        /// Хранилище профилей безопасности.
        /// </summary>
        public static ISecurityProfileRepository SecurityProfileRepository
        {
            get
            {
                lock (securityProfileRepositoryLock)
                {
                    // The check and the creation share the security profile lock, so at most one
                    // DbSecurityProfileRepository is cached at a time.
                    if (securityProfileRepository != null)
                        return securityProfileRepository;
                    else
                        return securityProfileRepository = new DbSecurityProfileRepository(compactor);
                }
            }

        }

        /// <summary>
        /// Хранилище списков сброса контактов из IM Roster.
        /// </summary>
        public static IPrivacyListRepository PrivacyListRepository
        {
            get
            {
                lock (privacyListRepositoryLock)
                {
                    // The privacy list repository follows the same create-once rule, guarded by
                    // its own lock.
                    if (privacyListRepository != null)
                        return privacyListRepository;
                    else
                        return privacyListRepository = new DbPrivacyListRepository(compactor);
                }
            }

        }

        /// <summary>
        /// Хранилище категорий.
        /// </summary>
        public static ICategoryRepository CategoryRepository
        {
            get
            {
                // The last lazily created repository. A value stored here stays until Unload
                // disposes it and clears categoryRepository.
                lock (categoryRepositoryLock)
                {
                    if (categoryRepository != null)
                        return categoryRepository;
                    else
                        return categoryRepository = new DbCategoryRepository(compactor);
                }
            }
        }
    }
}
