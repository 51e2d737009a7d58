/*
 * Declares a public user-command class that has no members.
 */
using MirPlugin.Common;
using MirPlugin.Data;
using System.Collections.Concurrent;
using System.Web.Script.Serialization;

namespace MirPlugin.UserCmd
{
    public class JsonUserCmd
    {
    }
}
