using System;

namespace App.Utility
{
    // A note shown with the field in the inspector.
    [AttributeUsage(AttributeTargets.Field)]
    public class CommentAttribute : Attribute
    {
        public readonly string comment;

        public CommentAttribute(string comment)
        {
            this.comment = comment;
        }
    }

    // Notes shown with the field in the inspector, one a line.
    [AttributeUsage(AttributeTargets.Field)]
    public class CommentsAttribute : Attribute
    {
        public readonly string[] comments;

        public CommentsAttribute(string[] comments)
        {
            this.comments = comments;
        }
    }
}
