/*
 * Describes one change to a stored object: the object, whether it was added, removed or updated,
 * and optionally which fields changed.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Storage.Application
{
    public class UpdateAction
    {
        public readonly Object UpdatedObject;
        public readonly UpdateOperation Operation;
        public readonly List<String> Fields;

        public UpdateAction(Object updatedObject, UpdateOperation operation, IEnumerable<String> fields)
        {
            UpdatedObject = updatedObject;
            Operation = operation;
            // With null fields the list stays null, so readers must not assume Fields is set.
            if (fields != null)
                Fields = new List<String>(fields);
        }
    }
}
