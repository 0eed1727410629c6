/*
 * Caches each user's permission set per repository, with every entry expiring a fixed time after
 * it was fetched. GetPermissions returns an unexpired entry, or else fetches the set through the
 * executor factory (or a per-call override) and stores it. OnCommandExecuted evicts entries after
 * successful commands that change users, roles or groups. The cache dictionaries are read and
 * written only while holding syncRoot.
 */
#nullable enable
using System;
using System.Collections.Generic;
using BrideLin;
using BrideLin.Commands;
using BrideLin.Queries;

namespace RecordExport
{
	internal class PermissionCache
	{
		private readonly object syncRoot = new object();

		/// <summary>
		/// The outer key is the repository id and the inner key the user name, both lower-cased so
		/// lookups ignore case.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, CacheEntry>> cache = new Dictionary<string, Dictionary<string, CacheEntry>>();

		private readonly Func<string, IQueryExecutor>? queryExecutorFactory;

		private readonly TimeSpan expirationTime;

		public PermissionCache(Func<string, IQueryExecutor>? getQueryExecutorFunc, TimeSpan expirationTime)
		{
			this.queryExecutorFactory = getQueryExecutorFunc;
			this.expirationTime = expirationTime;
		}

		private Func<string, IQueryExecutor>? QueryExecutorFactory
		{
			get
			{
				return this.queryExecutorFactory;
			}
		}

		private TimeSpan GetExpirationTime()
		{
			return this.expirationTime;
		}

		private Dictionary<string, Dictionary<string, CacheEntry>> GetCache()
		{
			return this.cache;
		}

		private static string GetCacheKey(UserContext user, string repo)
		{
			// Produces "Permissions.repo1.user1" for repository "Repo1" and user "User1".
			return "Permissions." + repo.ToLower() + "." + user.Name.ToLower();
		}

		public HashSet<PermissionEnum> GetPermissions(UserContext user, string qRepoId, Func<string, IQueryExecutor>? getQueryExecutorFuncOverride = null)
		{
			PermissionCache.CacheEntry timeAndPerms;

			// The permission query runs inside the lock, so concurrent callers wait and the set is
			// fetched only once per expiry.
			lock (this.syncRoot)
			{
				Dictionary<string, PermissionCache.CacheEntry> DRepoPerms;
				if (!this.GetCache().TryGetValue(qRepoId.ToLower(), out DRepoPerms))
				{
					DRepoPerms = new Dictionary<string, PermissionCache.CacheEntry>();
					this.GetCache()[qRepoId.ToLower()] = DRepoPerms;
				}
				// An entry expires once its expiry is at or before now. With a zero
				// expirationTime, every call queries again.
				if (!DRepoPerms.TryGetValue(user.Name.ToLower(), out timeAndPerms) || timeAndPerms.GetExpiry() <= DateTimeOffset.UtcNow)
				{
					HashSet<PermissionEnum> userPerms = this.QueryPermissions(user, qRepoId, getQueryExecutorFuncOverride);
					timeAndPerms = new PermissionCache.CacheEntry(DateTimeOffset.UtcNow + this.GetExpirationTime(), userPerms);
					DRepoPerms[user.Name.ToLower()] = timeAndPerms;
				}
				// Returns the cached set instance itself, so every caller receives the same set
				// until the entry is replaced.
				return timeAndPerms.GetPermissions();
			}
		}

		public void RemoveCachedPermissions(UserContext user, string qRepoId)
		{
			lock (this.syncRoot)
			{
				Dictionary<string, PermissionCache.CacheEntry> dictionary;
				if (this.GetCache().TryGetValue(qRepoId.ToLower(), out dictionary))
				{
					dictionary.Remove(user.Name.ToLower());
				}
			}
		}

		public void OnCommandExecuted(ICommand command, ICommandResult result, UserContext user, string qRepoId)
		{
			if (!result.Succeeded)
			{
				return;
			}
			CreateUser? createUser = command as CreateUser;
			if (createUser != null)
			{
				// Commands about a single user evict only that user's entry in this repository.
				this.RemoveCachedPermissions(createUser.Name, qRepoId);
				return;
			}
			EditUser? editUser = command as EditUser;
			if (editUser != null)
			{
				this.RemoveCachedPermissions(editUser.Name, qRepoId);
				return;
			}
			SetUserLicenseInfo? setUserLicenseInfo = command as SetUserLicenseInfo;
			if (setUserLicenseInfo != null)
			{
				this.RemoveCachedPermissions(setUserLicenseInfo.UserId, qRepoId);
				return;
			}
			// Role and group changes can affect any user in the repository, so its whole map is
			// dropped and rebuilt on demand.
			if (command is AddPermissionsToRole || command is RemovePermissionsFromRole || command is DeleteRole || command is EditUserGroup || command is AddUsersToGroup || command is RemoveUsersFromGroup || command is DeleteUserGroup)
			{
				lock (this.syncRoot)
				{
					this.GetCache().Remove(qRepoId.ToLower());
				}
			}
		}

		private HashSet<PermissionEnum> QueryPermissions(UserContext user, string qRepoId, Func<string, IQueryExecutor>? getQueryExecutorFuncOverride = null)
		{
			// The override takes precedence over the constructor's factory, so at least one of
			// them must be non-null.
			IQueryExecutor queryExecutor = (getQueryExecutorFuncOverride ?? this.QueryExecutorFactory)!(qRepoId);
			HashSet<PermissionEnum> result;
			try
			{
				// An executor that cannot query yields an empty set, which is cached until it
				// expires like any other.
				if (queryExecutor.CanQuery)
				{
					GetPermissions getPermissions = new GetPermissions();
					result = new HashSet<PermissionEnum>(queryExecutor.Execute<PermissionEnum>(getPermissions, user).Data);
				}
				else
				{
					result = new HashSet<PermissionEnum>();
				}
			}
			catch (Exception)
			{
				throw;
			}
			return result;
		}

		/// <summary>
		/// An immutable pairing of an expiry time with the permission set fetched for it.
		/// </summary>
		private readonly struct CacheEntry
		{
			public CacheEntry(DateTimeOffset expirationDate, HashSet<PermissionEnum> permissions)
			{
				this.expirationDate = expirationDate;
				this.permissions = permissions;
			}

			public DateTimeOffset GetExpiry()
			{
				return this.expirationDate;
			}

			public HashSet<PermissionEnum> GetPermissions()
			{
				return this.permissions;
			}

			private readonly DateTimeOffset expirationDate;

			private readonly HashSet<PermissionEnum> permissions;
		}
	}
}
