/*
 * Exception type whose two constructors pass straight through to System.Exception.
 */
using System;

namespace Dallatix.TerrainGeneration
{
    public class InvalidMeshException : System.Exception
    {
        public InvalidMeshException() : base() { }
        public InvalidMeshException(string message) : base(message) { }
    }
}
