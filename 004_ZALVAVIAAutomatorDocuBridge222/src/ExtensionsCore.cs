/*
 * Extension methods on the IExplore client that resolve an id to its document or version and that
 * apply attribute edits. Lookups branch on the id's first letter, case-insensitively: D means a
 * document, V a version, and any other letter an info object whose VersionId is followed. Version
 * ids reach GetDocument through VersionDTO.DocumentId. Every attribute overload funnels into
 * SetAttribute or ChangeAttribute, which build one action DTO and send it through the private
 * Update.
 */
using System.Collections.Generic;
using System.Linq;
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public static class ExtensionsCore
    {
        /// <summary>
        /// Returns null when a lookup finds nothing. dvoId must be non-null and non-empty, because
        /// its first character is read before any call.
        /// </summary>
        public static DocumentDTO GetDocument(
            this IExplore explore,
            string dvoId,
            bool includeChildren = false)
        {
            // For a D id, includeChildren switches from a plain Get by id to a read-permission
            // search on the 1ID attribute, taking the first hit. Either way, a result that is not
            // a DocumentDTO becomes null through the as cast.
            if (char.ToUpper(dvoId[0]) == 'D')
                return includeChildren
                           ? explore.Search(
                                   new SearchCriteria
                                       {
                                           PermissionType = SearchPermissionType.Read,
                                           Condition = new SearchAttributeCondition
                                                           {
                                                               Key = "1ID",
                                                               Value = dvoId
                                                           }
                                       }.CriteriaString,
                                   null).Items.FirstOrDefault() as DocumentDTO
                           : explore.Get(new[] { dvoId }).FirstOrDefault() as DocumentDTO;

            // Non-D ids go through GetVersion without children, so an id such as v42 or an
            // info-object id resolves to its version first. A null version ends the chain with
            // null.
            var version = explore.GetVersion(
                dvoId,
                false);

            // Recurses with the version's DocumentId and passes includeChildren on, so the D
            // branch above chooses between the search and the plain Get.
            return version == null ? null : explore.GetDocument(version.DocumentId, includeChildren);
        }

        public static VersionDTO GetVersion(
            this IExplore explore,
            string dvoId,
            bool includeChildren = false)
        {
            // A D id yields null at once.
            if (char.ToUpper(dvoId[0]) == 'D')
                return null;

            if (char.ToUpper(dvoId[0]) == 'V')
            {
                // Without children, a V id is fetched directly. With children, the id is searched
                // on the 2ID attribute and the first version of the first matching document is
                // returned, so the result depends on the order of that document's Versions.
                if (includeChildren == false)
                {
                    return explore.Get(new[] { dvoId }).FirstOrDefault() as VersionDTO;
                }

                var documentDvo =
                    explore.Search(
                            new SearchCriteria
                                {
                                    PermissionType = SearchPermissionType.Read,
                                    Condition = new SearchAttributeCondition
                                                    {
                                                        Key = "2ID",
                                                        Value = dvoId
                                                    }
                                }.CriteriaString,
                            null).Items.FirstOrDefault()
                        as DocumentDTO;
                return documentDvo == null ? null : documentDvo.Versions.FirstOrDefault();
            }

            // Any other first letter is fetched as an info object and resolved through its
            // VersionId, recursing with the same includeChildren. When the fetch yields no
            // InfoObjectDTO, the result is null.
            var infoObject = explore.Get(new[] { dvoId }).FirstOrDefault() as InfoObjectDTO;
            return infoObject == null ? null : explore.GetVersion(infoObject.VersionId, includeChildren);
        }

        /// <summary>
        /// This single-id, single-value form and the two overloads after it wrap their arguments in
        /// one-element arrays and end in the id-list, value-list overload below.
        /// </summary>
        public static void SetAttribute(
            this IExplore explore,
            string dvoId,
            string key,
            object value)
        {
            explore.SetAttribute(
                new[] { dvoId },
                key,
                new[] { value });
        }

        public static void SetAttribute(
            this IExplore explore,
            string dvoId,
            string key,
            IEnumerable<object> values)
        {
            explore.SetAttribute(
                new[] { dvoId },
                key,
                values);
        }

        public static void SetAttribute(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            string key,
            object value)
        {
            explore.SetAttribute(
                dvoIds,
                key,
                new[] { value });
        }

        /// <summary>
        /// Builds one SetAttributeActionDTO. Because of the null-conditional ToArray, a null values
        /// sequence leaves Value null rather than an empty array.
        /// </summary>
        public static void SetAttribute(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            string key,
            IEnumerable<object> values)
        {
            var action = new SetAttributeActionDTO
                             {
                                 Key = key,
                                 Value = values?.ToArray()
                             };

            explore.Update(
                dvoIds,
                action);
        }

        /// <summary>
        /// Adding and removing share ChangeAttribute: add passes its values as addValues with null
        /// removals, and remove does the reverse.
        /// </summary>
        public static void AddToAttribute(
            this IExplore explore,
            string dvoId,
            string key,
            object value)
        {
            explore.AddToAttribute(
                dvoId,
                key,
                new[] { value });
        }

        public static void AddToAttribute(
            this IExplore explore,
            string dvoId,
            string key,
            IEnumerable<object> values)
        {
            explore.AddToAttribute(
                new[] { dvoId },
                key,
                values);
        }

        public static void AddToAttribute(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            string key,
            IEnumerable<object> values)
        {
            explore.ChangeAttribute(
                dvoIds,
                key,
                values,
                null);
        }

        public static void RemoveFromAttribute(
            this IExplore explore,
            string dvoId,
            string key,
            object value)
        {
            explore.RemoveFromAttribute(
                dvoId,
                key,
                new[] { value });
        }

        public static void RemoveFromAttribute(
            this IExplore explore,
            string dvoId,
            string key,
            IEnumerable<object> values)
        {
            explore.RemoveFromAttribute(
                new[] { dvoId },
                key,
                values);
        }

        public static void RemoveFromAttribute(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            string key,
            IEnumerable<object> values)
        {
            explore.ChangeAttribute(
                dvoIds,
                key,
                null,
                values);
        }

        /// <summary>
        /// Each list is copied into an array once. Either list may be null, which leaves that side
        /// of the DTO null.
        /// </summary>
        public static void ChangeAttribute(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            string key,
            IEnumerable<object> addValues,
            IEnumerable<object> removeValues)
        {
            var action = new ChangeAttributeActionDTO
                             {
                                 Key = key,
                                 AddValue = addValues?.ToArray(),
                                 RemoveValue = removeValues?.ToArray()
                             };

            explore.Update(
                dvoIds,
                action);
        }

        /// <summary>
        /// Packs all actions and all ids into a single PropertyUpdateDTO, so every action applies
        /// to every id, and submits it as a one-element batch. ToArray throws ArgumentNullException
        /// when dvoIds is null.
        /// </summary>
        private static void Update(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            params PropertyUpdateActionDTO[] actions)
        {
            var propertyUpdate = new PropertyUpdateDTO
                                     {
                                         Actions = actions.ToArray(),
                                         Ids = dvoIds.ToArray()
                                     };

            explore.Update(new[] { propertyUpdate });
        }
    }
}
