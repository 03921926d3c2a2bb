/*
 * Carries one page annotation as plain settable properties: where it sits, what it shows and the
 * action with its script. A second constructor copies another instance field by field.
 */
using System;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// One annotation of a page with the action it triggers. Page is 0-based (the page index).
    /// </summary>
    public class AnnotationInfo
    {
        public int Page { get; set; }
        public string AnnotationType { get; set; }
        public string Content { get; set; }
        public string Rect { get; set; }
        public string ActionType { get; set; }
        public string Name { get; set; }
        public string JSCode { get; set; }
        /// <summary>
        /// The main constructor sets ID to 0, because it takes no id. Any other value has to be set
        /// later through this setter.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AnnotationInfo(
            int page,
            string annotationType,
            string content,
            string rect,
            string actionType,
            string name,
            string jsCode
            )
        {
            Page = page;
            AnnotationType = annotationType;
            Content = content;
            Rect = rect;
            ActionType = actionType;
            Name = name;
            JSCode = jsCode;
            // Every object made by this constructor starts with ID 0, so ids only tell objects
            // apart once a caller has assigned them.
            ID = 0;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public AnnotationInfo(AnnotationInfo ai)
        {
            Page = ai.Page;
            AnnotationType = ai.AnnotationType;
            Content = ai.Content;
            Rect = ai.Rect;
            ActionType = ai.ActionType;
            Name = ai.Name;
            JSCode = ai.JSCode;
            // All properties are value types or immutable strings, so the copy is fully
            // independent. Changing a property of the copy leaves the original unchanged.
            ID = ai.ID;
        }
    }
}
