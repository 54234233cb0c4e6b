/*
 * Pairs a non-nullable sale date, which reads DateTime.MinValue when unset, with a Ticket string.
 */
using System;

namespace VelviTix.Core.ViewModels.Order
{
    public class LojaVenda
    {
        public DateTime DataVenda { get; set; }
        public string Ticket { get; set; }
    }
}
