/*
 * Plain holder for one list group: its id, its name and its FriendsType kind.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
   public class Group
    {
        public String id;

        public String name;

        public FriendsType type;

    }
}
