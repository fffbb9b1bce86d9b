/*
 * Exception type signalling that a model definition name was registered twice.
 */
using System;

namespace SolbeTec.MVC
{
    public class DuplicateMVCDefinitionException : Exception
    {
        public DuplicateMVCDefinitionException()
        {

        }
    }
}
