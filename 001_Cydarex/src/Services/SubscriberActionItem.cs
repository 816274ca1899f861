/*
 * Pairs a subscriber id with string-keyed actions that each take an object.
 */
using System;
using System.Collections.Generic;

namespace Cydarex.Services
{
    public class SubscriberActionItem
    {
        public string SubscriberId { get; set; }

        public Dictionary<string,Action<object>> actionMap { get; set; }
    }
}
