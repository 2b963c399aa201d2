/*
 * Plain data containers describe a bug record as classes nested in CBugJson. RootObject holds a
 * list of Bug, and each Bug holds an AssignedToDetail and a CreatorDetail alongside its scalar and
 * list fields. Every property is a bare get/set pair over its own private field, with no
 * validation, conversion or shared state, so values come out exactly as they were set. Nothing is
 * initialized, so reference members start null, ints start at 0 and bools start at false until
 * something assigns them. Property names use lower snake_case, so renaming one changes its public
 * name.
 */
using System.Collections.Generic;

namespace FeedbackLibrary
{
	public class CBugJson
	{
		/// <summary>
		/// Holds the person a bug is assigned to. It has the same four members as CreatorDetail but
		/// is a separate type, so an instance of one cannot be assigned where the other is
		/// expected.
		/// </summary>
		public class AssignedToDetail
		{
			private string _email;
			private string _name;
			/// <summary>
			/// _id stays 0 when never set, which cannot be told apart from an explicit id of 0.
			/// </summary>
			private int _id;
			private string _real_name;
			public string email
			{
				get
				{
					return _email;
				}
				set
				{
					_email = value;
				}
			}
			public string name
			{
				get
				{
					return _name;
				}
				set
				{
					_name = value;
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
			public string real_name
			{
				get
				{
					return _real_name;
				}
				set
				{
					_real_name = value;
				}
			}
		}

		/// <summary>
		/// The fields are declared in a different order from AssignedToDetail, but the members
		/// match by name and type; a change made to one class is not carried to the other.
		/// </summary>
		public class CreatorDetail
		{
			private string _real_name;
			private string _name;
			private int _id;
			private string _email;
			public string real_name
			{
				get
				{
					return _real_name;
				}
				set
				{
					_real_name = value;
				}
			}
			public string name
			{
				get
				{
					return _name;
				}
				set
				{
					_name = value;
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
			public string email
			{
				get
				{
					return _email;
				}
				set
				{
					_email = value;
				}
			}
		}

		/// <summary>
		/// Holds one bug record; each public property reads and writes only its matching backing
		/// field, so setting one property never affects another.
		/// </summary>
		public class Bug
		{
			private string _platform;
			private string _target_milestone;
			/// <summary>
			/// The List&lt;object&gt; fields hold untyped elements, so callers must cast or inspect
			/// each element; an unset list is null rather than empty, and reading Count on it
			/// throws NullReferenceException.
			/// </summary>
			private List<object> _blocks;
			private string _creator;
			private string _url;
			private AssignedToDetail _assigned_to_detail;
			/// <summary>
			/// Times are kept as raw strings and never parsed here, so callers must parse
			/// creation_time and last_change_time themselves and handle whatever format is stored.
			/// </summary>
			private string _creation_time;
			private bool _is_open;
			private string _summary;
			private List<object> _groups;
			private List<object> _cc_detail;
			private string _resolution;
			private List<object> _cc;
			/// <summary>
			/// _deadline and _dupe_of are typed object, so they can hold null, a number, a string
			/// or any other value; code reading them must check the runtime type before use.
			/// </summary>
			private object _deadline;
			private List<object> _keywords;
			private string _classification;
			private CreatorDetail _creator_detail;
			private string _priority;
			private List<object> _flags;
			private List<object> _see_also;
			private object _dupe_of;
			private string _op_sys;
			private string _last_change_time;
			private string _status;
			private int _id;
			private string _whiteboard;
			private List<object> _alias;
			private string _product;
			private List<object> _depends_on;
			private bool _is_confirmed;
			private string _assigned_to;
			private string _severity;
			private string _component;
			private bool _is_creator_accessible;
			private bool _is_cc_accessible;
			private string _qa_contact;
			private string _version;
			/// <summary>
			/// _cf_upvote defaults to 0, so a record where it was never set reads the same as one
			/// explicitly set to 0.
			/// </summary>
			private int _cf_upvote;
			public string platform
			{
				get
				{
					return _platform;
				}
				set
				{
					_platform = value;
				}
			}
			public string target_milestone
			{
				get
				{
					return _target_milestone;
				}
				set
				{
					_target_milestone = value;
				}
			}
			public List<object> blocks
			{
				get
				{
					return _blocks;
				}
				set
				{
					_blocks = value;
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
			public string url
			{
				get
				{
					return _url;
				}
				set
				{
					_url = value;
				}
			}
			/// <summary>
			/// The getter returns the stored reference itself, so changes made through it show up
			/// on this Bug; it is null until assigned.
			/// </summary>
			public AssignedToDetail assigned_to_detail
			{
				get
				{
					return _assigned_to_detail;
				}
				set
				{
					_assigned_to_detail = value;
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
			/// <summary>
			/// The bool flags default to false, so a Bug whose flags were never set reads as not
			/// open, not confirmed and not accessible.
			/// </summary>
			public bool is_open
			{
				get
				{
					return _is_open;
				}
				set
				{
					_is_open = value;
				}
			}
			public string summary
			{
				get
				{
					return _summary;
				}
				set
				{
					_summary = value;
				}
			}
			public List<object> groups
			{
				get
				{
					return _groups;
				}
				set
				{
					_groups = value;
				}
			}
			public List<object> cc_detail
			{
				get
				{
					return _cc_detail;
				}
				set
				{
					_cc_detail = value;
				}
			}
			public string resolution
			{
				get
				{
					return _resolution;
				}
				set
				{
					_resolution = value;
				}
			}
			public List<object> cc
			{
				get
				{
					return _cc;
				}
				set
				{
					_cc = value;
				}
			}
			public object deadline
			{
				get
				{
					return _deadline;
				}
				set
				{
					_deadline = value;
				}
			}
			public List<object> keywords
			{
				get
				{
					return _keywords;
				}
				set
				{
					_keywords = value;
				}
			}
			public string classification
			{
				get
				{
					return _classification;
				}
				set
				{
					_classification = value;
				}
			}
			public CreatorDetail creator_detail
			{
				get
				{
					return _creator_detail;
				}
				set
				{
					_creator_detail = value;
				}
			}
			public string priority
			{
				get
				{
					return _priority;
				}
				set
				{
					_priority = value;
				}
			}
			public List<object> flags
			{
				get
				{
					return _flags;
				}
				set
				{
					_flags = value;
				}
			}
			public List<object> see_also
			{
				get
				{
					return _see_also;
				}
				set
				{
					_see_also = value;
				}
			}
			public object dupe_of
			{
				get
				{
					return _dupe_of;
				}
				set
				{
					_dupe_of = value;
				}
			}
			public string op_sys
			{
				get
				{
					return _op_sys;
				}
				set
				{
					_op_sys = value;
				}
			}
			public string last_change_time
			{
				get
				{
					return _last_change_time;
				}
				set
				{
					_last_change_time = value;
				}
			}
			public string status
			{
				get
				{
					return _status;
				}
				set
				{
					_status = value;
				}
			}
			/// <summary>
			/// No uniqueness is checked, so several Bug instances in one list may share the same id
			/// and are all kept.
			/// </summary>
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
			public string whiteboard
			{
				get
				{
					return _whiteboard;
				}
				set
				{
					_whiteboard = value;
				}
			}
			public List<object> alias
			{
				get
				{
					return _alias;
				}
				set
				{
					_alias = value;
				}
			}
			public string product
			{
				get
				{
					return _product;
				}
				set
				{
					_product = value;
				}
			}
			public List<object> depends_on
			{
				get
				{
					return _depends_on;
				}
				set
				{
					_depends_on = value;
				}
			}
			public bool is_confirmed
			{
				get
				{
					return _is_confirmed;
				}
				set
				{
					_is_confirmed = value;
				}
			}
			public string assigned_to
			{
				get
				{
					return _assigned_to;
				}
				set
				{
					_assigned_to = value;
				}
			}
			public string severity
			{
				get
				{
					return _severity;
				}
				set
				{
					_severity = value;
				}
			}
			public string component
			{
				get
				{
					return _component;
				}
				set
				{
					_component = value;
				}
			}
			public bool is_creator_accessible
			{
				get
				{
					return _is_creator_accessible;
				}
				set
				{
					_is_creator_accessible = value;
				}
			}
			public bool is_cc_accessible
			{
				get
				{
					return _is_cc_accessible;
				}
				set
				{
					_is_cc_accessible = value;
				}
			}
			public string qa_contact
			{
				get
				{
					return _qa_contact;
				}
				set
				{
					_qa_contact = value;
				}
			}
			public string version
			{
				get
				{
					return _version;
				}
				set
				{
					_version = value;
				}
			}
			public int cf_upvote
			{
				get
				{
					return _cf_upvote;
				}
				set
				{
					_cf_upvote = value;
				}
			}
		}

		/// <summary>
		/// The outermost container; bugs is null until set, so a missing list and an empty one
		/// differ: the empty list has Count 0, the missing one throws on Count.
		/// </summary>
		public class RootObject
		{
			private List<Bug> _bugs;
			public List<Bug> bugs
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
		}
	}
}
