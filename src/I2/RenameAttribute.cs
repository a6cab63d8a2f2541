/*
 * Carries a display name, an optional tooltip and a horizontal indent for a serialized field. The
 * name-only constructor uses an indent of 0.
 */
namespace I2
{
    using UnityEngine;

    public class RenameAttribute : PropertyAttribute
    {
        public readonly string Name;

        public readonly string Tooltip;

        public readonly int HorizSpace;

        public RenameAttribute( int hspace, string name, string tooltip = null )
        {
            Name = name;
            Tooltip = tooltip;
            HorizSpace = hspace;
        }

        public RenameAttribute( string name, string tooltip = null ) : this( 0, name, tooltip ) { }
    }
}
