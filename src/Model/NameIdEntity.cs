/*
 * Pairs an integer Id and a display Name with a value of enum T.
 */
using System;

namespace WSReport.Web.Model
{
    public class NameIdEntity<T> where T : Enum
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public T EnumValue { get; set; }
    }
}
