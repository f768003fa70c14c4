/*
 * Supplies IDateTime with the local system clock through DateTime.Now.
 */
using System;
using LorbeRel.Teams.Domain.Timer;

namespace LorbeRel.Teams.Timer
{
    public class CurrentDateTime : IDateTime
    {
        public DateTime Now { get { return DateTime.Now; } }
    }
}
