/*
 * Serializable container holding a list of taxpayer RFC strings, which starts empty.
 */
using System;
using System.Collections.Generic;

namespace HostClientWindows.Modelo
{
    [Serializable()]
    internal sealed class BinaryObject
    {
        public List<string> ListaRfcContribuyentes = new List<string>();
    }
}
