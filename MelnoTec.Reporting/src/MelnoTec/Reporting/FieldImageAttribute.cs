/*
 * Attribute carrying a single FieldImageType, fixed at construction and read through Type.
 */
using System;
namespace MelnoTec.Reporting
{
    public class FieldImageAttribute : Attribute
    {
        readonly FieldImageType type;

        public FieldImageAttribute(FieldImageType type)
        {

            this.type = type;
        }

        public FieldImageType Type
        {
            get { return type; }
        }
    }
}
