/*
 * One instructor listed on a course, with a join date and an owner flag.
 */
using System;
using PelriZa.Enums;

namespace PelriZa.Models
{
    public class InstructorModel
    {
        public string userId;
        public string firstName;
        public string lastName;
        public string email;
        public string state;
        public DateTime instructorJoinDate;
        public bool owner;
    }
}
