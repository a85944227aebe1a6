/*
 * Groups ModuleCommands with a buffer type, priority and mode. A default instance leaves the list
 * null.
 */
using System.Collections.Generic;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.UK
{
    public struct BufferCommands
    {
        public BufferType BufferType;
        public List<ModuleCommands> ModuleCommands;
        public Priority Priority;
        public BufferMode BufferMode;
    }
}
