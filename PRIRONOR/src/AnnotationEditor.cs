/*
 * Declares an editor subclassing IndEditor, with only an empty public constructor of its own.
 */
using PRIRONOR.Charting;

namespace PRIRONOR
{
    public class AnnotationEditor : IndEditor
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AnnotationEditor()
        {
           
        }
    }
}
