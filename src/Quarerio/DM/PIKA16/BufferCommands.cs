/*
 * A buffer of per-module command lists with its BufferType, Priority and BufferMode; in a default
 * value ModuleCommands is null.
 */
using System.Collections.Generic;
using Quarerio.Public;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.PIKA16
{
    public struct BufferCommands
    {
        public BufferType BufferType;
        public List<ModuleCommands> ModuleCommands;
        public Priority Priority;
        public Quarerio.Public.TK_16L.BufferMode BufferMode;
    }
}
