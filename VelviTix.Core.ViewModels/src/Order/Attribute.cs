/*
 * Simple record of an Id, a Description and a Value, all strings that start null.
 */
using Newtonsoft.Json;
using System;

namespace VelviTix.Core.ViewModels.Order
{
    public class Attribute
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }
}
