/*
 * Maps the submission-unit object graph onto nine tables through static TableMap definitions and
 * builds whole graphs back from them. Insert writes a unit, then its direct children, then the
 * rows under each context of use and each leaf, all inside one transaction of the shared
 * SubmissionCacheDatabase. Find reads the units matching a condition and then queries each child
 * table once per unit or per parent row. Conditions are SQL text with @p0, @p1 ... placeholders
 * and name columns in snake case, e.g. submission_unit_id_fk for SubmissionUnitIdFk.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.eValidator.SubmissionCache.Models;

namespace ZALVAVIA.eValidator.SubmissionCache.DAL.Repositories
{
    /// <summary>
    /// Stores submission units with everything read from them (documents, keywords, contexts of
    /// use with their keywords and replaces, contacts, leafs with their keywords) and loads them
    /// back. Deleting a unit deletes its rows in the other tables.
    /// </summary>
    public class SubmissionUnitRepository
    {
        /// <summary>
        /// After the table name come the table a row hangs under and the property that holds that
        /// row's id (both null here, for the top-level table), then the mapped properties.
        /// </summary>
        private static readonly TableMap<SubmissionUnit> SubmissionUnits = new TableMap<SubmissionUnit>("sc_submission_unit", null, null,
            "Path", "SchemaVersion", "Region", "ApplicationIdRoot", "ApplicationCode", "ApplicationCodeSystem", "ApplicationIdExtension",
            "SubmissionIdRoot", "SubmissionIdExtension", "SubmissionCode", "SequenceNumber", "SubmissionUnitCode", "SubmissionUnitIdRoot", "IsPrimary", "Checksum");
        private static readonly TableMap<Document> Documents = new TableMap<Document>("sc_document", "sc_submission_unit", "SubmissionUnitIdFk",
            "IdRoot", "IsTitleUpdate", "IsTextUpdate", "DocumentTitle", "DocumentTextLanguage", "DocumentTextReferenceValue", "DocumentTextDescriptionValue");
        private static readonly TableMap<Keyword> Keywords = new TableMap<Keyword>("sc_keyword", "sc_submission_unit", "SubmissionUnitIdFk",
            "Code", "CodeSystem", "ValueCode", "ValueCodeSystem", "ValueDisplayNameValue", "StatusCode", "IsUpdate");
        private static readonly TableMap<ContextOfUse> ContextOfUses = new TableMap<ContextOfUse>("sc_context_of_use", "sc_submission_unit", "SubmissionUnitIdFk",
            "IdRoot", "IdExtension", "Code", "StatusCode", "DocumentReferenceIdRoot", "DocumentReferenceIdExtension", "PriorityNumber", "IsUpdate");
        /// <summary>
        /// Hangs under a context of use rather than under the unit; the link is ContextOfUseId,
        /// which Insert fills in before writing.
        /// </summary>
        private static readonly TableMap<ContextOfUseKeyword> ContextOfUseKeywords = new TableMap<ContextOfUseKeyword>("sc_context_of_use_keyword", "sc_context_of_use", "ContextOfUseId",
            "Code", "CodeSystem");
        private static readonly TableMap<ContextOfUseReplace> ContextOfUseReplaces = new TableMap<ContextOfUseReplace>("sc_context_of_use_replace", "sc_context_of_use", "ContextOfUseId",
            "ReplaceIdRoot", "ReplaceIdExtension");
        private static readonly TableMap<Contact> Contacts = new TableMap<Contact>("sc_contact", "sc_submission_unit", "SubmissionUnitIdFk",
            "IdRoot", "Code", "StatusCode", "ContactPersonXml");
        private static readonly TableMap<Leaf> Leafs = new TableMap<Leaf>("sc_leaf", "sc_submission_unit", "SubmissionUnitIdFk",
            "LeafId", "Section", "Operation", "DocumentPath", "ModifiedFile", "LeafTitle");
        /// <summary>
        /// Hangs under sc_leaf through LeafId, which Insert fills in with the id returned for the
        /// leaf.
        /// </summary>
        private static readonly TableMap<LeafKeyword> LeafKeywords = new TableMap<LeafKeyword>("sc_leaf_keyword", "sc_leaf", "LeafId",
            "KeywordType", "Type", "Value");

        private readonly SubmissionCacheDatabase _database;

        public SubmissionUnitRepository(SubmissionCacheDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Creates the tables that do not exist yet.
        /// </summary>
        public void CreateTables()
        {
            _database.InTransaction(() =>
            {
                // Parent tables are listed first, so each child table is created after the table
                // it refers to.
                foreach (var sql in new[] { SubmissionUnits.CreateSql, Documents.CreateSql, Keywords.CreateSql, ContextOfUses.CreateSql, ContextOfUseKeywords.CreateSql,
                    ContextOfUseReplaces.CreateSql, Contacts.CreateSql, Leafs.CreateSql, LeafKeywords.CreateSql })
                    _database.Execute(null, "create table", sql);
            });
        }

        /// <summary>
        /// Inserts the unit and its children; the unit and every child get their new ids.
        /// </summary>
        public void Insert(SubmissionUnit submissionUnit)
        {
            // A failure at any row rolls back the unit and every child already written. When
            // called inside another InTransaction, these writes join that outer transaction
            // instead.
            _database.InTransaction(() =>
            {
                // The unit goes in first and receives its new id before any child row is written.
                submissionUnit.SetId(SubmissionUnits.Insert(_database, submissionUnit));
                foreach (var document in submissionUnit.Documents)
                    Documents.Insert(_database, document);
                foreach (var keyword in submissionUnit.Keywords)
                    Keywords.Insert(_database, keyword);
                foreach (var contact in submissionUnit.Contacts)
                    Contacts.Insert(_database, contact);
                foreach (var contextOfUse in submissionUnit.ContextOfUses)
                {
                    // The returned id is needed to link this context's keywords and replaces, so
                    // those rows are written right after the context.
                    var contextOfUseId = ContextOfUses.Insert(_database, contextOfUse);
                    foreach (var keyword in contextOfUse.Keywords)
                    {
                        keyword.ContextOfUseId = contextOfUseId;
                        ContextOfUseKeywords.Insert(_database, keyword);
                    }
                    foreach (var replace in contextOfUse.Replaces)
                    {
                        replace.ContextOfUseId = contextOfUseId;
                        ContextOfUseReplaces.Insert(_database, replace);
                    }
                }
                foreach (var leaf in submissionUnit.Leafs)
                {
                    // The same pattern is used for leaves: the leaf id comes back first, then each
                    // leaf keyword is stamped with it and inserted.
                    var leafId = Leafs.Insert(_database, leaf);
                    foreach (var keyword in leaf.Keywords)
                    {
                        keyword.LeafId = leafId;
                        LeafKeywords.Insert(_database, keyword);
                    }
                }
            });
        }

        public void Delete(long submissionUnitId)
        {
            // Only the unit row is addressed here, with the id passed in as parameter @p0.
            SubmissionUnits.Delete(_database, "id = @p0", submissionUnitId);
        }

        /// <summary>
        /// The units matching the condition, each with its children.
        /// </summary>
        public SubmissionUnit[] Find(string condition, params object[] values)
        {
            // For each unit this costs 5 queries, plus 2 per context of use, plus 1 per leaf. For
            // example, a unit with 3 contexts and 10 leafs costs 5 + 6 + 10 = 21 queries on top of
            // this one.
            var submissionUnits = SubmissionUnits.Select(_database, condition, values);
            foreach (var submissionUnit in submissionUnits)
            {
                submissionUnit.Documents = Documents.Select(_database, "submission_unit_id_fk = @p0", submissionUnit.Id);
                submissionUnit.Keywords = Keywords.Select(_database, "submission_unit_id_fk = @p0", submissionUnit.Id);
                submissionUnit.Contacts = Contacts.Select(_database, "submission_unit_id_fk = @p0", submissionUnit.Id);
                // Goes through LoadContextOfUses, the same path FindContextOfUses uses, so
                // contexts come back with their keywords and replaces either way.
                submissionUnit.ContextOfUses = LoadContextOfUses("submission_unit_id_fk = @p0", submissionUnit.Id).ToList();
                submissionUnit.Leafs = Leafs.Select(_database, "submission_unit_id_fk = @p0", submissionUnit.Id);
                foreach (var leaf in submissionUnit.Leafs)
                    leaf.Keywords = LeafKeywords.Select(_database, "leaf_id = @p0", leaf.Id);
            }
            return submissionUnits.ToArray();
        }

        /// <summary>
        /// The units of one application: region, application type (code) and number (extension).
        /// </summary>
        public SubmissionUnit[] FindByApplication(string region, string applicationCode, string applicationIdExtension)
        {
            // Order matters: region binds to @p0, applicationCode to @p1 and
            // applicationIdExtension to @p2.
            return Find("region = @p0 AND application_code = @p1 AND application_id_extension = @p2", region, applicationCode, applicationIdExtension);
        }

        public Document[] FindDocuments(string idRoot)
        {
            // Searches the documents of every stored unit, across all applications.
            return Documents.Select(_database, "id_root = @p0", idRoot).ToArray();
        }

        public ContextOfUse[] FindContextOfUses(string idRoot)
        {
            // Matches contexts of any stored unit by id root; their keywords and replaces are
            // filled in as in Find.
            return LoadContextOfUses("id_root = @p0", idRoot);
        }

        private ContextOfUse[] LoadContextOfUses(string condition, params object[] values)
        {
            var contextOfUses = ContextOfUses.Select(_database, condition, values);
            foreach (var contextOfUse in contextOfUses)
            {
                // Costs two queries per context: one for its keywords and one for its replaces.
                contextOfUse.Keywords = ContextOfUseKeywords.Select(_database, "context_of_use_id = @p0", contextOfUse.Id);
                contextOfUse.Replaces = ContextOfUseReplaces.Select(_database, "context_of_use_id = @p0", contextOfUse.Id);
            }
            return contextOfUses.ToArray();
        }
    }
}
