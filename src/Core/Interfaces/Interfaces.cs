/*
 * Declares the contracts core code uses for the signed-in user, the current context, localisation,
 * mandator settings, user item locking and background jobs. ICurrentContext extends ILangSet, so
 * every context also offers both Localize overloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using Veldabex.Core.Enums;

namespace Veldabex.Core.Interfaces
{
    public interface IAppUser
    {
        string ResourceString(string key);
        string ResourceStringWithSeparator(string key);
        int LanguageId { get; }
        Guid MandantId { get; }
        CultureInfo CultureInfo { get; }
        string LogonName { get; }
        string Name { get; }
        int UserId { get; }
        List<Guid> OrganisationUnits { get; }
        string UserName { get; }
        bool HasFunction(Function functionToCheck);
    }

    public interface ICurrentContext : ILangSet
    {
        IUser User { get; set; }
        IMandator Mandator { get; set; }
    }

    public interface ILangSet
    {
        string Localize(string resourceKey);
        string Localize(int languageId, string resourceKey);
    }

    public interface IMandator
    {
        Guid Id { get; set; }
        T Setting<T>(string settingKey);
    }

    public interface IUser
    {
        int Id { get; set; }
        int Language { get; set; }
    }

    public interface IUserItemLockManager
    {
        /// <summary>
        /// Takes any number of item ids through params, so one call covers several items, and the
        /// caller learns the outcome only through the returned bool.
        /// </summary>
        bool LockUserItem(int userId, int lockTimeoutMilliseconds, params Guid[] itemIds);
        bool UnlockUserItem(int userId, params Guid[] itemIds);
    }

    public interface IVeldabexJob
    {
        /// <summary>
        /// Run gets a ManualResetEvent that the caller can Set to signal the job, together with a
        /// process id and a parameter string.
        /// </summary>
        void Run(string parameters, int processId, ManualResetEvent stopJob);
        int WarnTimeSpan { get; set; }
        int ErrorTimeSpan { get; set; }
    }
}
