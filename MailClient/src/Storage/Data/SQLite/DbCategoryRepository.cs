/*
 * Stores mail categories and their links to categorised parent items in SQLite, using the
 * Categories and CategoryRelations tables of the attached category_index database. The base
 * DbRepository drives category rows through the Load, Store, Update and Invalidate overrides here.
 * Relation rows are handled directly by the relation methods, which reuse four commands prepared
 * in the constructor and serialise access by locking databaseConnection. That same lock guards
 * subscription to the six relation events, which fire around relation adds, removals and
 * modifications. When categories themselves are modified, the relations that point at them are
 * loaded and reported through the relation modify events, so listeners on relations also learn of
 * category changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using MailClient.Categories;
using MailClient.Db;
using MailClient.Storage.Query;
using MailClient.UI.Themes;

namespace MailClient.Storage.Data.SQLite
{
  internal class DbCategoryRepository : DbRepository<ICategoryRepositoryItem>, ICategoryRepository, IRepository<ICategoryRepositoryItem>, IRepositoryBase, IDisposable
  {
    /// <summary>
    /// Prepared once in the constructor and reused for every call. Because the instances are
    /// shared, each use clears Parameters first and runs while databaseConnection is locked, so two
    /// threads cannot mix their parameter sets.
    /// </summary>
    private readonly IDbCommand addCommand;
    private readonly IDbCommand addRelationCommand;
    private readonly IDbCommand loadRelationCommand;
    private readonly IDbCommand countRelationCommand;
    /// <summary>
    /// Column positions in category_index.Categories, looked up once in the constructor so Load can
    /// read each row by index instead of by name.
    /// </summary>
    private readonly int ordinalId;
    private readonly int ordinalName;
    private readonly int ordinalFixedName;
    private readonly int ordinalColor;
    private readonly int ordinalFlags;
    private readonly int ordinalPriority;
    /// <summary>
    /// Column positions in category_index.CategoryRelations, looked up the same way in the
    /// constructor.
    /// </summary>
    private readonly int ordinalRelationId;
    private readonly int ordinalRelationParentId;
    private readonly int ordinalRelationParentType;
    private readonly int ordinalRelationCategoryId;
    private readonly int ordinalRelationFlags;

    /// <summary>
    /// Backing delegates for the public relation events. The accessors below change them only under
    /// the databaseConnection lock, which is the same lock AddRelation, RemoveRelations and
    /// ModifyRelation hold while raising them.
    /// </summary>
    private event EventHandler<ItemEventArgs<ICategorizableRepositoryItem>> addingRelations;

    private event EventHandler<ItemEventArgs<ICategorizableRepositoryItem>> addedRelations;

    private event EventHandler<ItemEventArgs<CategoryRelation>> removingRelations;

    private event EventHandler<ItemEventArgs<CategoryRelation>> removedRelations;

    private event EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>> modifyingRelations;

    private event EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>> modifiedRelations;

    public event EventHandler<ItemEventArgs<ICategorizableRepositoryItem>> AddingRelations
    {
      add
      {
        lock (databaseConnection)
          addingRelations += value;
      }
      remove
      {
        lock (databaseConnection)
          addingRelations -= value;
      }
    }

    public event EventHandler<ItemEventArgs<ICategorizableRepositoryItem>> AddedRelations
    {
      add
      {
        lock (databaseConnection)
          addedRelations += value;
      }
      remove
      {
        lock (databaseConnection)
          addedRelations -= value;
      }
    }

    public event EventHandler<ItemEventArgs<CategoryRelation>> RemovingRelations
    {
      add
      {
        lock (databaseConnection)
          removingRelations += value;
      }
      remove
      {
        lock (databaseConnection)
          removingRelations -= value;
      }
    }

    public event EventHandler<ItemEventArgs<CategoryRelation>> RemovedRelations
    {
      add
      {
        lock (databaseConnection)
          removedRelations += value;
      }
      remove
      {
        lock (databaseConnection)
          removedRelations -= value;
      }
    }

    public event EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>> ModifyingRelations
    {
      add
      {
        lock (databaseConnection)
          modifyingRelations += value;
      }
      remove
      {
        lock (databaseConnection)
          modifyingRelations -= value;
      }
    }

    public event EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>> ModifiedRelations
    {
      add
      {
        lock (databaseConnection)
          modifiedRelations += value;
      }
      remove
      {
        lock (databaseConnection)
          modifiedRelations -= value;
      }
    }

    /// <summary>
    /// Invokes the handlers only when at least one is attached. The other five On*Relations methods
    /// follow the same pattern for their own event.
    /// </summary>
    protected void OnAddingRelations(ItemEventArgs<ICategorizableRepositoryItem> args)
    {
      if (this.addingRelations == null)
        return;
      this.addingRelations(this, args);
    }

    protected void OnAddedRelations(ItemEventArgs<ICategorizableRepositoryItem> args)
    {
      if (this.addedRelations == null)
        return;
      this.addedRelations(this, args);
    }

    protected void OnRemovingRelations(ItemEventArgs<CategoryRelation> args)
    {
      if (this.removingRelations == null)
        return;
      this.removingRelations(this, args);
    }

    protected void OnRemovedRelations(ItemEventArgs<CategoryRelation> args)
    {
      if (this.removedRelations == null)
        return;
      this.removedRelations(this, args);
    }

    protected void OnModifyingRelations(ItemPropertyChangedEventArgs<CategoryRelation> args)
    {
      if (this.modifyingRelations == null)
        return;
      this.modifyingRelations(this, args);
    }

    protected void OnModifiedRelations(ItemPropertyChangedEventArgs<CategoryRelation> args)
    {
      if (this.modifiedRelations == null)
        return;
      this.modifiedRelations(this, args);
    }

    /// <summary>
    /// After the base raises its own item event, this loads every relation whose categoryId is one
    /// of the changed categories. It raises ModifyingRelations for those relations with the
    /// property names passed through PrependClassName with "Category", so relation listeners can
    /// tell a category change apart from a change to the relation's own fields.
    /// </summary>
    protected override void OnModifyingItems(object sender, ItemPropertyChangedEventArgs<ICategoryRepositoryItem> args)
    {
      base.OnModifyingItems(sender, args);
      CategoryRelationList categoryRelationList = this.LoadRelations(args.Items);
      ICollection<string> propertyNames = ItemPropertyChangedEventArgs<object>.PrependClassName("Category", args.PropertyNames);
      this.OnModifyingRelations(new ItemPropertyChangedEventArgs<CategoryRelation>(categoryRelationList, propertyNames));
    }

    /// <summary>
    /// Mirrors OnModifyingItems for the completed change. Relations are queried again, so the list
    /// reflects the database state at the moment the modified event is raised.
    /// </summary>
    protected override void OnModifiedItems(object sender, ItemPropertyChangedEventArgs<ICategoryRepositoryItem> args)
    {
      base.OnModifiedItems(sender, args);
      CategoryRelationList categoryRelationList = this.LoadRelations(args.Items);
      ICollection<string> propertyNames = ItemPropertyChangedEventArgs<object>.PrependClassName("Category", args.PropertyNames);
      this.OnModifiedRelations(new ItemPropertyChangedEventArgs<CategoryRelation>(categoryRelationList, propertyNames));
    }

    /// <summary>
    /// The base receives the Categories table and the category_index name. The commands then reach
    /// that attached database through the category_index prefix.
    /// </summary>
    public DbCategoryRepository(Compactor compactor)
      : base(compactor, "Categories", new string[] { "category_index" })
    {
      // The insert and the last_insert_rowid() select run as one command, so ExecuteScalar returns
      // the rowid of the category just inserted.
      this.addCommand = this.databaseConnection.CreateCommand();
      this.addCommand.CommandText = "INSERT INTO \"Categories\" ( \"name\", \"color\", \"flags\", \"fixedName\", \"priority\" ) VALUES  (@name, @color, @flags, @fixedName, @priority); SELECT last_insert_rowid()";
      this.addCommand.Prepare();
      this.addRelationCommand = this.databaseConnection.CreateCommand();
      this.addRelationCommand.CommandText = "INSERT INTO category_index.CategoryRelations (\t\"parentId\", \"parentType\", \"categoryId\", \"flags\")\tVALUES \t(@parentId, @parentType, @categoryId, @flags);SELECT last_insert_rowid()";
      this.addRelationCommand.Prepare();
      this.loadRelationCommand = this.databaseConnection.CreateCommand();
      // Relations for one parent are returned joined to their category, ordered by priority with
      // the highest first, and by id ascending among equal priorities. Because this is an inner
      // join, a relation whose category row is missing is skipped.
      this.loadRelationCommand.CommandText = "SELECT * FROM category_index.CategoryRelations JOIN category_index.Categories ON category_index.CategoryRelations.categoryId = category_index.Categories.id WHERE parentId=@parentId AND parentType=@parentType ORDER BY category_index.Categories.priority DESC, category_index.Categories.id ASC";
      this.loadRelationCommand.Prepare();
      this.countRelationCommand = this.databaseConnection.CreateCommand();
      this.countRelationCommand.CommandText = "SELECT COUNT(*) FROM category_index.CategoryRelations JOIN category_index.Categories ON category_index.CategoryRelations.categoryId = category_index.Categories.id WHERE parentId=@parentId AND parentType=@parentType";
      this.countRelationCommand.Prepare();
      // Each table is opened only to read its schema. GetOrdinal needs no Read call, so this also
      // works when the table is empty, but it throws if a named column does not exist.
      using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
      {
        dbCommand.CommandText = "SELECT * FROM category_index.Categories;";
        using (IDataReader dataReader = dbCommand.ExecuteReader())
        {
          this.ordinalId = dataReader.GetOrdinal("id");
          this.ordinalName = dataReader.GetOrdinal("name");
          this.ordinalFixedName = dataReader.GetOrdinal("fixedName");
          this.ordinalColor = dataReader.GetOrdinal("color");
          this.ordinalFlags = dataReader.GetOrdinal("flags");
          this.ordinalPriority = dataReader.GetOrdinal("priority");
        }
      }
      using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
      {
        dbCommand.CommandText = "SELECT * FROM category_index.CategoryRelations;";
        using (IDataReader dataReader = dbCommand.ExecuteReader())
        {
          this.ordinalRelationId = dataReader.GetOrdinal("id");
          this.ordinalRelationParentId = dataReader.GetOrdinal("parentId");
          this.ordinalRelationParentType = dataReader.GetOrdinal("parentType");
          this.ordinalRelationCategoryId = dataReader.GetOrdinal("categoryId");
          this.ordinalRelationFlags = dataReader.GetOrdinal("flags");
        }
      }
    }

    /// <summary>
    /// The four prepared commands are disposed before the base disposes the connection, whatever
    /// the value of disposing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      this.addCommand.Dispose();
      this.addRelationCommand.Dispose();
      this.loadRelationCommand.Dispose();
      this.countRelationCommand.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Flags are stored as Int64 and cast back to the enum. Color holds only RGB, so OR-ing with
    /// -16777216, which is 0xFF000000, restores full alpha. For example, a stored 16711680
    /// (0xFF0000) loads as opaque red 0xFFFF0000.
    /// </summary>
    protected override ICategoryRepositoryItem Load(IDataReader reader)
    {
      return new DbCategoryRepositoryItem((ulong) reader.GetInt64(this.ordinalId), this, (CategoryObjectFlags) reader.GetInt64(this.ordinalFlags), reader.GetString(this.ordinalName), reader.GetString(this.ordinalFixedName), new ColorPreset(Color.FromArgb(reader.GetInt32(this.ordinalColor) | -16777216)), reader.GetInt32(this.ordinalPriority));
    }

    /// <summary>
    /// Inserts a new category row and returns a new DbCategoryRepositoryItem. That item copies the
    /// values of the input and carries the generated rowid as its oid, while the input item itself
    /// is left untouched.
    /// </summary>
    protected override ICategoryRepositoryItem Store(ICategoryRepositoryItem item)
    {
      this.addCommand.Parameters.Clear();
      MailClient.Db.Database.AddParameter(this.addCommand, "@name", item.Name);
      MailClient.Db.Database.AddParameter(this.addCommand, "@fixedName", item.FixedName);
      // Only the low 24 bits, the RGB part, are kept and alpha is dropped. A base color of
      // 0x80FF0000 is stored as 16711680, and Load then reads it back with alpha 255.
      MailClient.Db.Database.AddParameter(this.addCommand, "@color", ((long) item.ColorPreset.BaseColor.ToArgb() & 16777215L));
      MailClient.Db.Database.AddParameter(this.addCommand, "@flags", (long) item.Flags);
      MailClient.Db.Database.AddParameter(this.addCommand, "@priority", item.Priority);
      // ExecuteScalar returns the rowid as a boxed long, so it is unboxed to long before the
      // conversion to ulong.
      ulong oid = (ulong) (long) this.addCommand.ExecuteScalar();
      return new DbCategoryRepositoryItem(oid, this, item);
    }

    protected override void Update(IEnumerable<ICategoryRepositoryItem> items, IEnumerable<string> propertyNames)
    {
      // The foreach casts each element to DbCategoryRepositoryItem, so any other
      // ICategoryRepositoryItem implementation throws InvalidCastException here.
      foreach (DbCategoryRepositoryItem repositoryItem in items)
      {
        using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
        {
          StringBuilder stringBuilder = new StringBuilder();
          foreach (string propertyName in propertyNames)
          {
            string str = "@" + propertyName;
            // Property names are used directly as column names and parameter names, so they must
            // match the column spellings exactly, such as "fixedName".
            stringBuilder.AppendFormat("{0}={1},", propertyName, str);
            string index;
            if ((index = propertyName) != null)
            {
              switch (index)
              {
                case "name":
                  MailClient.Db.Database.AddParameter(dbCommand, str, repositoryItem.Name);
                  // Each continue moves on to the next property name. Only a name that matches
                  // none of the five cases reaches the throw below.
                  continue;
                case "fixedName":
                  MailClient.Db.Database.AddParameter(dbCommand, str, repositoryItem.FixedName);
                  continue;
                case "color":
                  MailClient.Db.Database.AddParameter(dbCommand, str, ((long) repositoryItem.ColorPreset.BaseColor.ToArgb() & 16777215L));
                  continue;
                case "flags":
                  MailClient.Db.Database.AddParameter(dbCommand, str, (long) repositoryItem.Flags);
                  continue;
                case "priority":
                  MailClient.Db.Database.AddParameter(dbCommand, str, repositoryItem.Priority);
                  continue;
              }
            }
            // An unsupported property name aborts the whole Update, but UPDATE statements already
            // executed for earlier items in the sequence stay in effect.
            throw new NotImplementedException("TODO_STORAGE: Category");
          }
          // Drops the trailing comma. With no property names the builder is empty, so this throws
          // ArgumentOutOfRangeException; at least one name is required.
          stringBuilder.Remove(stringBuilder.Length - 1, 1);
          dbCommand.CommandText = string.Format("UPDATE " + this.indexTable + " SET {0} WHERE id=@id", stringBuilder.ToString());
          MailClient.Db.Database.AddParameter(dbCommand, "@id", repositoryItem.Oid);
          dbCommand.ExecuteNonQuery();
        }
      }
    }

    protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items)
    {
      base.RemoveOids<ST>(oidList, items);
    }

    /// <summary>
    /// Deletes the rows of tableName whose oid matches any item, in its own transaction. For oids 4
    /// and 9 the statement is "DELETE FROM &lt;tableName&gt; WHERE oid IN (4,9)".
    /// </summary>
    private void RemoveDependentItems<T>(string tableName, IEnumerable<T> items) where T : RepositoryItem
    {
      using (IDbTransaction dbTransaction = this.databaseConnection.BeginTransaction())
      {
        try
        {
          StringBuilder stringBuilder = new StringBuilder();
          stringBuilder.AppendFormat("DELETE FROM {0} WHERE oid IN (", tableName);
          foreach (T obj in items)
          {
            stringBuilder.Append(obj.Oid.ToString());
            stringBuilder.Append(',');
          }
          // A trailing comma means at least one oid was appended. With no items the last character
          // is still '(', so no statement runs and the transaction commits empty.
          if (stringBuilder[stringBuilder.Length - 1] == ',')
          {
            stringBuilder[stringBuilder.Length - 1] = ')';
            using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
            {
              dbCommand.CommandText = stringBuilder.ToString();
              dbCommand.ExecuteNonQuery();
            }
          }
          // A failure rolls the transaction back and rethrows the original exception, so the
          // caller sees the error and no rows are deleted.
          dbTransaction.Commit();
        }
        catch (Exception)
        {
          dbTransaction.Rollback();
          throw;
        }
      }
    }

    /// <summary>
    /// After the base invalidation, each item's store field is set to null. The items are cast with
    /// as, so they are expected to be DbCategoryRepositoryItem instances.
    /// </summary>
    protected override void Invalidate<ST>(IEnumerable<ST> items)
    {
      base.Invalidate<ST>(items);
      foreach (ICategoryRepositoryItem categoryRepositoryItem in items)
        (categoryRepositoryItem as DbCategoryRepositoryItem).store = null;
    }

    protected override bool FindCallback(QueryCondition query, object context, out string processedQuery)
    {
      return base.FindCallback(query, context, out processedQuery);
    }

    /// <summary>
    /// The parent type forms part of every relation key stored and queried here. All is refused
    /// because it names no single concrete type.
    /// </summary>
    internal static CategoryParentTypes GetParentType(ICategorizableRepositoryItem parent)
    {
      if (parent.CategoryParentType == CategoryParentTypes.All)
        throw new NotSupportedException("Unknown parent type");
      return parent.CategoryParentType;
    }

    /// <summary>
    /// Raises AddingRelations, inserts every relation inside one transaction, and returns the
    /// stored copies with their new ids. If any insert fails, everything is rolled back, the
    /// exception is rethrown, and neither targetCollection nor AddedRelations sees anything.
    /// </summary>
    public IEnumerable<CategoryRelation> AddRelation(ICategorizableRepositoryItem parentItem, IEnumerable<CategoryRelation> items, ICollection<CategoryRelation> targetCollection)
    {
      lock (this.databaseConnection)
      {
        // This is raised before the transaction opens, so handlers run even when the inserts later
        // fail.
        this.OnAddingRelations(new ItemEventArgs<ICategorizableRepositoryItem>(parentItem));
        using (IDbTransaction dbTransaction = this.databaseConnection.BeginTransaction())
        {
          List<CategoryRelation> list = new List<CategoryRelation>();
          try
          {
            // StoreRelation locks databaseConnection again. This is fine because Monitor locks are
            // reentrant on the same thread.
            foreach (CategoryRelation relation in items)
              list.Add(this.StoreRelation(parentItem, relation));
            dbTransaction.Commit();
            // targetCollection is filled only after Commit succeeds, so it never holds relations
            // that were rolled back. Passing null skips this step.
            if (targetCollection != null)
            {
              foreach (CategoryRelation categoryRelation in list)
                targetCollection.Add(categoryRelation);
            }
          }
          catch (Exception)
          {
            dbTransaction.Rollback();
            throw;
          }
          this.OnAddedRelations(new ItemEventArgs<ICategorizableRepositoryItem>(parentItem));
          return list;
        }
      }
    }

    /// <summary>
    /// Returns the relations of one parent in the priority order of loadRelationCommand.
    /// GetParentType throws before any query runs if the parent's type is All.
    /// </summary>
    public CategoryRelationList LoadRelations(ICategorizableRepositoryItem parentItem)
    {
      CategoryRelationList categoryRelationList = new CategoryRelationList();
      CategoryParentTypes parentType = DbCategoryRepository.GetParentType(parentItem);
      lock (this.databaseConnection)
      {
        this.loadRelationCommand.Parameters.Clear();
        MailClient.Db.Database.AddParameter(this.loadRelationCommand, "@parentId", parentItem.Oid);
        MailClient.Db.Database.AddParameter(this.loadRelationCommand, "@parentType", (long) parentType);
        using (IDataReader dataReader = this.loadRelationCommand.ExecuteReader())
        {
          // Each category is resolved through FindByOid on this repository. Columns are read by
          // name here rather than through the cached relation ordinals.
          while (dataReader.Read())
            categoryRelationList.Add(new DbCategoryRelation((ulong) (long) dataReader["id"], parentItem.Oid, parentType, this.FindByOid((ulong) (long) dataReader["categoryId"]), (CategoryRelationshipFlags) (long) dataReader["flags"]));
        }
      }
      return categoryRelationList;
    }

    /// <summary>
    /// The categories are turned into an id list, which LoadRelations(string) places inside an IN
    /// clause.
    /// </summary>
    public CategoryRelationList LoadRelations(IEnumerable<ICategoryRepositoryItem> items)
    {
      return this.LoadRelations(DbCategoryRepository.buildOidList(items));
    }

    /// <summary>
    /// categoryOidList is pasted verbatim into the IN (...) clause, so it must be a comma-separated
    /// list of numeric ids, for example "3,8". Relations of every parent type are returned in table
    /// order.
    /// </summary>
    public CategoryRelationList LoadRelations(string categoryOidList)
    {
      CategoryRelationList categoryRelationList = new CategoryRelationList();
      lock (this.databaseConnection)
      {
        using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
        {
          dbCommand.CommandText = "SELECT * FROM category_index.CategoryRelations WHERE categoryId IN (" + categoryOidList + ");";
          using (IDataReader dataReader = dbCommand.ExecuteReader())
          {
            while (dataReader.Read())
              categoryRelationList.Add(new DbCategoryRelation((ulong) (long) dataReader["id"], (ulong) (long) dataReader["parentId"], (CategoryParentTypes) (long) dataReader["parentType"], this.FindByOid((ulong) (long) dataReader["categoryId"]), (CategoryRelationshipFlags) (long) dataReader["flags"]));
          }
        }
      }
      return categoryRelationList;
    }

    /// <summary>
    /// Counts through the same join as loadRelationCommand, so a relation whose category row no
    /// longer exists is not counted.
    /// </summary>
    public int GetRelationsCount(ICategorizableRepositoryItem parentItem)
    {
      CategoryParentTypes parentType = DbCategoryRepository.GetParentType(parentItem);
      lock (this.databaseConnection)
      {
        this.countRelationCommand.Parameters.Clear();
        MailClient.Db.Database.AddParameter(this.countRelationCommand, "@parentId", parentItem.Oid);
        MailClient.Db.Database.AddParameter(this.countRelationCommand, "@parentType", (long) parentType);
        return (int) (long) this.countRelationCommand.ExecuteScalar();
      }
    }

    /// <summary>
    /// Inserts each relation through StoreRelation without a surrounding transaction or events. If
    /// a later insert fails, the earlier ones remain, and the returned copies are discarded.
    /// </summary>
    public void StoreRelations(ICategorizableRepositoryItem storedItem, IEnumerable<CategoryRelation> relations)
    {
      foreach (CategoryRelation relation in relations)
        this.StoreRelation(storedItem, relation);
    }

    /// <summary>
    /// Inserts one relation row and returns a DbCategoryRelation that carries the new rowid
    /// together with the parent's oid and type.
    /// </summary>
    protected CategoryRelation StoreRelation(ICategorizableRepositoryItem parentItem, CategoryRelation relation)
    {
      lock (this.databaseConnection)
      {
        this.addRelationCommand.Parameters.Clear();
        MailClient.Db.Database.AddParameter(this.addRelationCommand, "@parentId", parentItem.Oid);
        // GetParentType runs before the insert, so a parent of type All throws without writing a
        // row.
        MailClient.Db.Database.AddParameter(this.addRelationCommand, "@parentType", (long) DbCategoryRepository.GetParentType(parentItem));
        MailClient.Db.Database.AddParameter(this.addRelationCommand, "@categoryId", relation.Category.Oid);
        MailClient.Db.Database.AddParameter(this.addRelationCommand, "@flags", relation.Flags);
        ulong oid = (ulong) (long) this.addRelationCommand.ExecuteScalar();
        return new DbCategoryRelation(oid, parentItem.Oid, parentItem.CategoryParentType, relation);
      }
    }

    /// <summary>
    /// Builds one UPDATE per relation in the same way as Update. Only "flags" is accepted; any
    /// other name throws, and an empty name list fails when the trailing comma is trimmed.
    /// </summary>
    protected void UpdateRelations(IEnumerable<CategoryRelation> CategoryRelations, IEnumerable<string> propertyNames)
    {
      lock (this.databaseConnection)
      {
        foreach (CategoryRelation relation in CategoryRelations)
        {
          using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
          {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string propertyName in propertyNames)
            {
              string str = "@" + propertyName;
              stringBuilder.AppendFormat("{0}={1},", propertyName, str);
              string index;
              if ((index = propertyName) != null && index == "flags")
                MailClient.Db.Database.AddParameter(dbCommand, str, relation.Flags);
              else
                throw new NotImplementedException("TODO_STORAGE: CategoryRelation");
            }
            stringBuilder.Remove(stringBuilder.Length - 1, 1);
            dbCommand.CommandText = string.Format("UPDATE  category_index.CategoryRelations SET {0} WHERE id=@id", stringBuilder.ToString());
            MailClient.Db.Database.AddParameter(dbCommand, "@id", relation.Oid);
            dbCommand.ExecuteNonQuery();
          }
        }
      }
    }

    /// <summary>
    /// The removing event, the delete transaction and the removed event all run under one lock. If
    /// the delete throws, RemovedRelations is not raised.
    /// </summary>
    public void RemoveRelations(IEnumerable<CategoryRelation> relations)
    {
      lock (this.databaseConnection)
      {
        this.OnRemovingRelations(new ItemEventArgs<CategoryRelation>(relations));
        this.RemoveDependentItems<CategoryRelation>("category_index.CategoryRelations", relations);
        this.OnRemovedRelations(new ItemEventArgs<CategoryRelation>(relations));
      }
    }

    /// <summary>
    /// Deletes every relation whose parent is one of the items, with one DELETE for each parent
    /// type. For example, oids 3 and 5 of one type and 7 of another give "parentId IN (3,5)" and
    /// "parentId IN (7)", each paired with its own parentType.
    /// </summary>
    public void RemoveItemRelations<TItem>(IEnumerable<TItem> items) where TItem : ICategorizableRepositoryItem
    {
      Dictionary<long, List<string>> dictionary = new Dictionary<long, List<string>>();
      foreach (TItem parentItem in items)
      {
        // Grouping by type is needed because a parentId is only unique together with its
        // parentType.
        long key = (long) DbCategoryRepository.GetParentType(parentItem);
        if (!dictionary.ContainsKey(key))
          dictionary[key] = new List<string>();
        dictionary[key].Add(parentItem.Oid.ToString());
      }
      foreach (KeyValuePair<long, List<string>> keyValuePair in dictionary)
      {
        string str = string.Join(",", keyValuePair.Value.ToArray());
        lock (this.databaseConnection)
        {
          using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
          {
            // Each statement runs under its own lock and without a transaction or events. If a
            // later statement fails, the groups already deleted stay deleted.
            dbCommand.CommandText = "DELETE FROM category_index.CategoryRelations WHERE parentId IN (" + str + ") AND parentType=" + keyValuePair.Key.ToString() + ";";
            dbCommand.ExecuteScalar();
          }
        }
      }
    }

    /// <summary>
    /// Raises ModifyingRelations, updates the given relations inside one transaction, and raises
    /// ModifiedRelations only after Commit succeeds. On failure it rolls back and rethrows.
    /// </summary>
    public virtual void ModifyRelation(ICategorizableRepositoryItem parentItem, IEnumerable<CategoryRelation> items, IEnumerable<string> propertyNames)
    {
      lock (this.databaseConnection)
      {
        // The same args instance is passed to both events, so handlers of the two events see the
        // same relations and property names.
        ItemPropertyChangedEventArgs<CategoryRelation> args = new ItemPropertyChangedEventArgs<CategoryRelation>(items, propertyNames);
        this.OnModifyingRelations(args);
        using (IDbTransaction dbTransaction = this.databaseConnection.BeginTransaction())
        {
          try
          {
            this.UpdateRelations(items, propertyNames);
            dbTransaction.Commit();
          }
          catch
          {
            dbTransaction.Rollback();
            throw;
          }
          this.OnModifiedRelations(args);
        }
      }
    }

    /// <summary>
    /// Returns the distinct parentIds of the given relation ids, limited to parents of parentType.
    /// The ids are joined into the IN clause, so 2 and 6 become "id IN (2,6)".
    /// </summary>
    public IList<ulong> GetParentOidsForRelations(ICollection<CategoryRelation> relations, CategoryParentTypes parentType)
    {
      List<string> stringList = new List<string>(relations.Count);
      foreach (CategoryRelation relation in (IEnumerable<CategoryRelation>) relations)
        stringList.Add(relation.Oid.ToString());
      string relationOidList = string.Join(",", stringList.ToArray());
      List<ulong> ulongList = new List<ulong>();
      lock (this.databaseConnection)
      {
        using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
        {
          dbCommand.CommandText = "SELECT DISTINCT parentId FROM category_index.CategoryRelations WHERE id IN (" + relationOidList + ") AND parentType=" + ((long) parentType).ToString() + ";";
          using (IDataReader dataReader = dbCommand.ExecuteReader())
          {
            while (dataReader.Read())
              ulongList.Add((ulong) (long) dataReader["parentId"]);
          }
        }
      }
      return ulongList;
    }

    /// <summary>
    /// Returns each distinct parent of parentType that is linked to at least one of the categories,
    /// using the same IN list that LoadRelations builds.
    /// </summary>
    public IList<ulong> GetParentOidsForCategories(ICollection<ICategoryRepositoryItem> categories, CategoryParentTypes parentType)
    {
      string categoryOidList = DbCategoryRepository.buildOidList(categories);
      List<ulong> ulongList = new List<ulong>();
      lock (this.databaseConnection)
      {
        using (IDbCommand dbCommand = this.databaseConnection.CreateCommand())
        {
          dbCommand.CommandText = "SELECT DISTINCT parentId FROM category_index.CategoryRelations WHERE categoryId IN (" + categoryOidList + ") AND parentType=" + ((long) parentType).ToString() + ";";
          using (IDataReader dataReader = dbCommand.ExecuteReader())
          {
            while (dataReader.Read())
              ulongList.Add((ulong) (long) dataReader["parentId"]);
          }
        }
      }
      return ulongList;
    }

    /// <summary>
    /// This override and the ones after it forward unchanged to DbRepository. Behaviour specific to
    /// categories lives in the protected overrides and hooks above.
    /// </summary>
    public override IEnumerable<ICategoryRepositoryItem> Add<ST>(object senderContext, IEnumerable<ST> items)
    {
      return base.Add<ST>(senderContext, items);
    }

    public override void Remove<ST>(object senderContext, IEnumerable<ST> items)
    {
      base.Remove<ST>(senderContext, items);
    }

    public override void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames)
    {
      base.Modify<ST>(senderContext, items, propertyNames);
    }

    public override void ModifyItem<ST>(object senderContext, ST item, string propertyName)
    {
      base.ModifyItem<ST>(senderContext, item, propertyName);
    }

    public override void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames)
    {
      base.ModifyItem<ST>(senderContext, item, propertyNames);
    }

    public override void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName)
    {
      base.Modify<ST>(senderContext, items, propertyName);
    }

    public override IEnumerable<ICategoryRepositoryItem> Add<ST>(IEnumerable<ST> items)
    {
      return base.Add<ST>(items);
    }

    public override void Remove<ST>(IEnumerable<ST> items)
    {
      base.Remove<ST>(items);
    }

    public override void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames)
    {
      base.Modify<ST>(items, propertyNames);
    }

    public override void ModifyItem<ST>(ST item, string propertyName)
    {
      base.ModifyItem<ST>(item, propertyName);
    }

    public override void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames)
    {
      base.ModifyItem<ST>(item, propertyNames);
    }

    public override void Modify<ST>(IEnumerable<ST> items, string propertyName)
    {
      base.Modify<ST>(items, propertyName);
    }
  }
}
