/*
 * Stores a WebDAV tree in SQL Server tables and serves it to the WebDAVEngine base class, which
 * calls these overrides. Each resource is keyed by a path id made by joining its path segments
 * with "/". Its data is spread over four tables: resource holds the folder flag, dates and parent
 * link; resourceproperty holds properties; resourcecontent holds file bytes and content type;
 * resourcelock holds locks. Every method opens its own connection from the "WebDAVSqlServer"
 * connection string. Updates replace rows by deleting and re-inserting them inside a
 * TransactionScope.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Collections;
using System.Threading;
using System.Transactions;
using System.Web;

using Galsatix.WebDAV;

namespace SqlWebDAV
{
	public sealed class SqlWebDAVEngine : WebDAVEngine
	{
		/// <summary>
		/// Builds the resource on one open connection with up to three queries: the resource row,
		/// then its properties, then either child names or file content. It returns null when no
		/// resource row matches the path id.
		/// </summary>
		public override Resource GetResource(string[] resourcePath)
		{
			Resource resource = null;
			// get the resource
			string pathId = GetPathId(resourcePath);

			// The using block disposes the connection, and with it all readers, when the method
			// returns.
			using (SqlConnection cn = new SqlConnection(
				ConfigurationManager.ConnectionStrings["WebDAVSqlServer"].ConnectionString))
			{
				cn.Open();
				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = "select isfolder, created, modified from resource where pathid = @pathid";
				cmd.Parameters.Add(new SqlParameter("@pathid", pathId));

				using (SqlDataReader r = cmd.ExecuteReader())
				{
					if (r.Read())
					{
						// Column 0 is isfolder, so false gives a FileResource. The nulls passed to
						// the constructors are filled in by the queries that follow.
						if (r.GetBoolean(0) == false)
						{
							resource = new FileResource(resourcePath, r.GetDateTime(1), r.GetDateTime(2), null, null, null);
						}
						else
						{
							resource = new FolderResource(resourcePath, r.GetDateTime(1), r.GetDateTime(2), null, null);
						}

					}
				}

				// if we have a resource continue and select some more data
				if (resource != null)
				{
					// get properties
					ArrayList props = new ArrayList();

					SqlCommand cmd2 = cn.CreateCommand();
					cmd2.CommandText = "select name, namespace, value from resourceproperty where pathid = @pathid";
					cmd2.Parameters.Add(new SqlParameter("@pathid", pathId));

					using (SqlDataReader r = cmd2.ExecuteReader())
					{
						while (r.Read())
						{
							props.Add(new ResourceProperty(r.GetString(0), r.GetString(1), r.GetString(2)));
						}
						// The array is sized only after all rows are read, so a resource with no
						// properties gets an empty array, not null.
						resource.ResourceProperties = new ResourceProperty[props.Count];
						props.CopyTo(resource.ResourceProperties);
					}

					// check whether we have a folder
					if (resource is FolderResource)
					{
						// retrieve the childs
						ArrayList members = new ArrayList();

						SqlCommand cmd3 = cn.CreateCommand();
						// Children are the rows whose parentpathid equals this path id, which is
						// how UpdateResource links them. Only their names are collected.
						cmd3.CommandText = "select name from resource where parentpathid = @pathid";
						cmd3.Parameters.Add(new SqlParameter("@pathid", pathId));
						using (SqlDataReader r = cmd3.ExecuteReader())
						{
							while (r.Read())
							{
								members.Add(r.GetString(0));
							}
							((FolderResource)resource).Members = new string[members.Count];
							members.CopyTo(((FolderResource)resource).Members);
						}
					}
					else
					{
						// if its a file retrieve the contents
						SqlCommand cmd4 = cn.CreateCommand();
						cmd4.CommandText = "select content, contenttype from resourcecontent where pathid = @pathid";
						cmd4.Parameters.Add(new SqlParameter("@pathid", pathId));
						using (SqlDataReader r = cmd4.ExecuteReader())
						{
							// With no resourcecontent row, Content and ContentType keep whatever
							// the constructor set from the nulls it was given.
							if (r.Read())
							{
								((FileResource)resource).ContentType = r.GetString(1);

								((FileResource)resource).Content = new byte[r.GetBytes(0, 0, null, 0, Int32.MaxValue)];
								r.GetBytes(0, 0, ((FileResource)resource).Content, 0, ((FileResource)resource).Content.Length);
							}
						}
					}
				}
			}
			return resource;
		}
		/// <summary>
		/// Rewrites every row for the resource by deleting and re-inserting it. The resourcelock
		/// table is left untouched.
		/// </summary>
		public override void UpdateResource(Resource resource)
		{
			string pathId = GetPathId(resource.ResourcePath);
			string parentPathId = GetParentPathId(resource.ResourcePath);

			using (SqlConnection cn = new SqlConnection(
				ConfigurationManager.ConnectionStrings["WebDAVSqlServer"].ConnectionString))
			using (TransactionScope scope = new TransactionScope())
			{

				// The scope is created before Open, so the connection enlists in it when it opens,
				// and all the commands below commit or roll back together.
				cn.Open();

				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = "delete from resource where pathid=@pathid";
				cmd.Parameters.Add(new SqlParameter("@pathid", pathId));

				cmd.ExecuteNonQuery();


				SqlCommand cmd2 = cn.CreateCommand();
				cmd2.CommandText = "insert into resource (pathid,parentpathid,isfolder,name,created,modified)" +
					" values(@pathid,@parentpathid,@isfolder,@name,@created,@modified)";
				cmd2.Parameters.Add(new SqlParameter("@pathid", pathId));

				//Quick way of checking for dbNull
				if (parentPathId != null)
				{
					cmd2.Parameters.Add(new SqlParameter("@parentpathid", parentPathId));
				}
				else
				{
					cmd2.Parameters.Add(new SqlParameter("@parentpathid", DBNull.Value));

				}
				// The bool parameter goes into isfolder, which GetResource reads back with
				// GetBoolean.
				cmd2.Parameters.Add(new SqlParameter("@isfolder", (resource is FolderResource)));

				cmd2.Parameters.Add(new SqlParameter("@name", resource.Name));
				cmd2.Parameters.Add(new SqlParameter("@created", resource.Created));
				cmd2.Parameters.Add(new SqlParameter("@modified", resource.Modified));

				cmd2.ExecuteNonQuery();


				// Only files have a content row, so folders skip both the delete and the insert.
				if (resource is FileResource)
				{
					// delete any existing content
					SqlCommand cmd3 = cn.CreateCommand();
					cmd3.CommandText = "delete from resourcecontent where pathid=@pathid";
					cmd3.Parameters.Add(new SqlParameter("@pathid", pathId));

					cmd3.ExecuteNonQuery();

					// and create a new row
					SqlCommand cmd4 = cn.CreateCommand();
					cmd4.CommandText = "insert into resourcecontent (pathid,content,contenttype)" +
						" values(@pathid,@content,@contenttype)";
					cmd4.Parameters.Add(new SqlParameter("@pathid", pathId));
					cmd4.Parameters.Add(new SqlParameter("@content", ((FileResource)resource).Content));
					cmd4.Parameters.Add(new SqlParameter("@contenttype", ((FileResource)resource).ContentType));

					cmd4.ExecuteNonQuery();
				}

				// remove existing properties
				SqlCommand cmd5 = cn.CreateCommand();
				cmd5.CommandText = "delete from resourceproperty where pathid=@pathid";
				cmd5.Parameters.Add(new SqlParameter("@pathid", pathId));

				cmd5.ExecuteNonQuery();


				// insert new properties
				foreach (ResourceProperty prop in resource.ResourceProperties)
				{
					SqlCommand cmd6 = cn.CreateCommand();
					cmd6.CommandText = "insert into resourceproperty (pathid,name,namespace,value)" +
						" values (@pathid,@name,@namespace,@value)";
					cmd6.Parameters.Add(new SqlParameter("@pathid", pathId));
					cmd6.Parameters.Add(new SqlParameter("@name", prop.Name));
					cmd6.Parameters.Add(new SqlParameter("@namespace", prop.Namespace));
					cmd6.Parameters.Add(new SqlParameter("@value", prop.Value));

					cmd6.ExecuteNonQuery();
				}
				// Without this call, disposing the scope rolls back. So an exception in any
				// command above undoes all of them.
				scope.Complete();
			}
		}
		/// <summary>
		/// Deletes the property and content rows first, then the resource row itself. It does not
		/// open a TransactionScope, and it leaves lock rows and any rows whose parentpathid points
		/// here in place.
		/// </summary>
		public override void DeleteResource(Resource resource)
		{
			string pathId = GetPathId(resource.ResourcePath);

			using (SqlConnection cn = new SqlConnection(
				ConfigurationManager.ConnectionStrings["WebDAVSqlServer"].ConnectionString))
			{
				cn.Open();
				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = "delete from resourceproperty where pathid=@pathid";
				cmd.Parameters.Add(new SqlParameter("@pathid", pathId));

				cmd.ExecuteNonQuery();


				// delete contents already existing
				SqlCommand cmd2 = cn.CreateCommand();
				cmd2.CommandText = "delete from resourcecontent where pathid=@pathid";
				cmd2.Parameters.Add(new SqlParameter("@pathid", pathId));

				cmd2.ExecuteNonQuery();


				// delete resource
				SqlCommand cmd3 = cn.CreateCommand();
				cmd3.CommandText = "delete from resource where pathid=@pathid";
				cmd3.Parameters.Add(new SqlParameter("@pathid", pathId));

				cmd3.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Returns every lock row for the path, whatever its expires value, and an empty array when
		/// there are none.
		/// </summary>
		public override ResourceLock[] GetLocks(string[] resourcePath)
		{
			string pathId = GetPathId(resourcePath);

			using (SqlConnection cn = new SqlConnection(
				ConfigurationManager.ConnectionStrings["WebDAVSqlServer"].ConnectionString))
			{
				cn.Open();

				ArrayList locks = new ArrayList();

				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = "select token, owner, deep, exclusive, timeout, expires from resourcelock where pathid=@pathid";
				cmd.Parameters.Add(new SqlParameter("@pathid", pathId));

				using (SqlDataReader r = cmd.ExecuteReader())
				{
					while (r.Read())
					{
						// Reader columns follow the select list: token, owner, deep, exclusive,
						// timeout, expires. The constructor takes them in that order after the
						// path.
						locks.Add(new ResourceLock(resourcePath, r.GetString(0), r.GetString(1), r.GetBoolean(2), r.GetBoolean(3), r.GetInt32(4), r.GetDateTime(5)));
					}
					ResourceLock[] ret = new ResourceLock[locks.Count];
					locks.CopyTo(ret);
					return ret;
				}
			}
		}
		/// <summary>
		/// Upserts one lock, keyed on path id and token, by deleting and inserting inside a
		/// TransactionScope. Other locks on the same path are kept.
		/// </summary>
		public override void UpdateLock(ResourceLock resourceLock)
		{
			using (SqlConnection cn = new SqlConnection(
				ConfigurationManager.ConnectionStrings["WebDAVSqlServer"].ConnectionString))
			using (TransactionScope scope = new TransactionScope())
			{
				cn.Open();

				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = "delete from resourcelock where pathid=@pathid and token=@token";
				// The path id is computed here and again for the insert. Both calls give the same
				// string for the same path.
				cmd.Parameters.Add(new SqlParameter("@pathid", GetPathId(resourceLock.ResourcePath)));
				cmd.Parameters.Add(new SqlParameter("@token", resourceLock.Token));

				cmd.ExecuteNonQuery();


				SqlCommand cmd2 = cn.CreateCommand();
				cmd2.CommandText = "insert into resourcelock (pathid,token,owner,timeout,deep,exclusive,expires) "
					+ "values(@pathid,@token,@owner,@timeout,@deep,@exclusive,@expires)";
				cmd2.Parameters.Add(new SqlParameter("@pathid", GetPathId(resourceLock.ResourcePath)));
				cmd2.Parameters.Add(new SqlParameter("@token", resourceLock.Token));
				cmd2.Parameters.Add(new SqlParameter("@owner", resourceLock.Owner));
				cmd2.Parameters.Add(new SqlParameter("@timeout", resourceLock.Timeout));
				cmd2.Parameters.Add(new SqlParameter("@deep", resourceLock.Deep));
				cmd2.Parameters.Add(new SqlParameter("@exclusive", resourceLock.Exclusive));
				cmd2.Parameters.Add(new SqlParameter("@expires", resourceLock.Expires));

				cmd2.ExecuteNonQuery();
				scope.Complete();
			}
		}
		/// <summary>
		/// Removes only the row matching both the path id and the token, so other locks on the same
		/// resource stay.
		/// </summary>
		public override void DeleteLock(ResourceLock resourceLock)
		{
			using (SqlConnection cn = new SqlConnection(
				ConfigurationManager.ConnectionStrings["WebDAVSqlServer"].ConnectionString))
			{
				cn.Open();

				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = "delete from resourcelock where pathid=@pathid and token=@token";
				cmd.Parameters.Add(new SqlParameter("@pathid", GetPathId(resourceLock.ResourcePath)));
				cmd.Parameters.Add(new SqlParameter("@token", resourceLock.Token));

				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Example: ["docs","a.txt"] gives "docs/a.txt". The result is the key in all four tables.
		/// </summary>
		private string GetPathId(string[] resourcePath)
		{
			return String.Join("/", resourcePath);
		}
		/// <summary>
		/// Example: ["docs","a.txt"] copies only "docs" into a one-element array, giving "docs",
		/// which becomes the parentpathid that GetResource uses to list folder members.
		/// </summary>
		private string GetParentPathId(string[] resourcePath)
		{
			if (resourcePath == null || resourcePath.Length == 0)
				return null;

			string[] parentPath = new string[resourcePath.Length - 1];

			for (int i = 0; i < resourcePath.Length - 1; i++)
			{
				parentPath[i] = resourcePath[i];
			}

			return GetPathId(parentPath);
		}
	}

}
