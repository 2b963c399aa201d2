/*
 * Plain data containers describe comments grouped under a bug: RootObject holds a Bugs object,
 * Bugs holds a single BugID, and BugID holds the list of Comment records. Each property only reads
 * or writes its own private field, so nothing is validated, and unset members stay null, 0 or
 * false.
 */
using System.Collections.Generic;

namespace FeedbackLibrary
{
	public class CCommentJson
	{
		public class Comment
		{
			/// <summary>
			/// attachment_id is typed object, so it may be null or any value and needs a runtime
			/// type check before use.
			/// </summary>
			private object _attachment_id;
			private int _bug_id;
			private int _count;
			private string _creation_time;
			private string _creator;
			private int _id;
			private bool _is_private;
			private List<object> _tags;
			private string _text;
			private string _time;
			public object attachment_id
			{
				get
				{
					return _attachment_id;
				}
				set
				{
					_attachment_id = value;
				}
			}
			public int bug_id
			{
				get
				{
					return _bug_id;
				}
				set
				{
					_bug_id = value;
				}
			}
			public int count
			{
				get
				{
					return _count;
				}
				set
				{
					_count = value;
				}
			}
			public string creation_time
			{
				get
				{
					return _creation_time;
				}
				set
				{
					_creation_time = value;
				}
			}
			public string creator
			{
				get
				{
					return _creator;
				}
				set
				{
					_creator = value;
				}
			}
			public int id
			{
				get
				{
					return _id;
				}
				set
				{
					_id = value;
				}
			}
			public bool is_private
			{
				get
				{
					return _is_private;
				}
				set
				{
					_is_private = value;
				}
			}
			public List<object> tags
			{
				get
				{
					return _tags;
				}
				set
				{
					_tags = value;
				}
			}
			public string text
			{
				get
				{
					return _text;
				}
				set
				{
					_text = value;
				}
			}
			public string time
			{
				get
				{
					return _time;
				}
				set
				{
					_time = value;
				}
			}
		}

		/// <summary>
		/// An unset comment list is null rather than empty, so check it before iterating.
		/// </summary>
		public class BugID
		{
			private List<Comment> _comments;
			public List<Comment> comments
			{
				get
				{
					return _comments;
				}
				set
				{
					_comments = value;
				}
			}
		}

		/// <summary>
		/// Holds one BugID rather than a collection, so this shape carries a single group of
		/// comments; the property shares its name with its type.
		/// </summary>
		public class Bugs
		{
			private BugID _BugID;
			public BugID BugID
			{
				get
				{
					return _BugID;
				}
				set
				{
					_BugID = value;
				}
			}
		}

		/// <summary>
		/// Declares no members, so RootObject.comments can hold an instance but carries no data
		/// through it.
		/// </summary>
		public class Comments
		{
		}

		public class RootObject
		{
			private Bugs _bugs;
			private Comments _comments;
			public Bugs bugs
			{
				get
				{
					return _bugs;
				}
				set
				{
					_bugs = value;
				}
			}
			public Comments comments
			{
				get
				{
					return _comments;
				}
				set
				{
					_comments = value;
				}
			}
		}
	}
}
