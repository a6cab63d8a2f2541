/*
 * Carries no data; putting it on a serialized field only marks that field for a matching
 * PropertyDrawer.
 */
using UnityEngine;
 
public class BitmaskAttribute : PropertyAttribute
{
    public BitmaskAttribute() {}
}
