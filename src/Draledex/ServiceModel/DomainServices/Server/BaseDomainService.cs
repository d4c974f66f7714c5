using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel.DomainServices.Server;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using Crs.Db;
using crs.Helpers;
using LinqToDB.Data;
using NLog;
using System.Runtime.Caching;

namespace Draledex.ServiceModel.DomainServices.Server
{
    /// <summary>
    /// Базовый сервис Доменных сущностей
    /// </summary>
    public class BaseDomainService : DomainService
    {
		#region Приватные ресурсы

        /// <summary>
        /// Логер
        /// </summary>
        static readonly NLog.ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Получить строку с адресом удаленного клиента
        /// </summary>
        /// <returns></returns>
        static string GetRemote_Addr()
        {
            // Outside an ASP.NET request there is no HttpContext, so the address is null.
            if (HttpContext.Current == null)
                return null;
            return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
        }

        /// <summary>
        /// Обработать ошибку при обработке исключения
        /// </summary>
        /// <param name="ex">Исключение</param>
        static void HandleError(Exception ex)
        {
            try
            { 
				// Any failure while writing or flushing the log is swallowed so that logging never
				// replaces the original exception.
				CrsHelper.WriteException(Log, ex);
                CrsHelper.FlushLog();
            }
            catch (Exception)
            {
            }
        }

        #endregion
		
        #region Публичные ресурсы

		/// <summary>
        /// Контекст данных 
        /// </summary>
        readonly Lazy<DataConnection> _WellsiteContext = new Lazy<DataConnection>(() => CrsDataHelper.CreateWellsiteContext());

        /// <summary>
        /// Контекст данных 
        /// </summary>
        public DataConnection WellsiteContext
        {
            get { return _WellsiteContext.Value; }
        }

		/// <summary>
        /// Получить запрос
        /// </summary>
        public static IncomingWebRequestContext IncomingRequest
        {
            // WebOperationContext.Current is null outside a WCF web operation, so reading this
            // there throws.
            get { return WebOperationContext.Current.IncomingRequest; }
        }

        /// <summary>
        /// Создать контекст
        /// </summary>
        /// <returns></returns>
        protected virtual CrsContext CreateDataContext()
        {
            return CrsDataHelper.CreateWellsiteContext();
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The connection is disposed only if something read WellsiteContext; checking
            // IsValueCreated avoids opening a connection just to close it.
            base.Dispose(disposing);
            
            if (_WellsiteContext.IsValueCreated)
                _WellsiteContext.Value.Dispose();
        }

        public override bool Submit(ChangeSet changeSet)
        {
            // The transaction is opened on the lazily created shared connection, so the connection
            // exists before base.Submit runs the change set; all operations in one submit share it
            // and commit together.
            WellsiteContext.BeginTransaction();
            var succeeded = base.Submit(changeSet);
            // Only a successful submit is committed; a failed or rejected one (false) is rolled
            // back, and one that throws leaves the transaction uncommitted.
            if (succeeded)
                WellsiteContext.CommitTransaction();
            else
                WellsiteContext.RollbackTransaction();
            return succeeded;
        }

        /// <summary>
        /// Запустить длительную операцию в этом сервисе. 
        /// Операция запускается в отдельном упревляемом потоке (инструментарий Task).
        /// </summary>
        /// <typeparam name="T">Тип, возвращаемый длительной операцией</typeparam>
        /// <param name="producer">Делегат, выполняющий длительную операцию</param>
        /// <param name="producerArgs">Параметры для делегата</param>
        /// <returns>Уникальный ключ для хранения ссылки на задачу (Task)</returns>
        protected string Begin_<T>(Delegate producer, params object[] producerArgs)
        {
            Task<T> op = Task.Factory.StartNew(() =>
            {
                try
                {
                    return (T)producer.DynamicInvoke(producerArgs);
                }
                catch (Exception ex)
                {
                    CrsHelper.WriteException(Log, ex);
                    // The delegate runs through DynamicInvoke, which wraps the delegate's own
                    // exception in TargetInvocationException; the inner one is rethrown so callers
                    // see the real error.
                    throw ex.InnerException ?? ex;
                }
            });
            // The key is the service type name plus the task id, joined with "$", for example
            // "MyService$17"; it is what the client sends back to Complete_.
            string hKey = String.Join("$", GetType().Name, op.Id);
            // The task stays cached while it keeps being read within three minutes of the last
            // access; after that the key is gone and Complete_ throws ArgumentException.
            CrsHelper.CrsAddSlidingTime(MemoryCache.Default, hKey, op, TimeSpan.FromMinutes(3), null);
            return hKey;
        }

        /// <summary>
        /// Получение результата длительной операции. Эта операция должна запускаться в этом сервисе с помощью метода Begin_. 
        /// Если длительная операция не выполнена (т.е. она еще выполняется или ее выполнение завершилось с ошибкой), то возвращается <code>null</code>.
        /// </summary>
        /// <typeparam name="T">Тип, к которому приводится возвращаемый длительной операцией результат</typeparam>
        /// <param name="hKey">Уникальный ключ для хранения ссылки на задачу (Task); возвращается методом Begin_</param>
        /// <param name="removeTask">Если true, то в случае успешного выполнения задачи (Task) она удаляется из глобального кэша системы</param>
        /// <returns>Результат выполнения длительной операции или <code>null</code> в случае когда операция не выполнена</returns>
        /// <exception cref="ArgumentException">В случае если операция с таким ключом не найдена в глобальном кэше системы</exception>
        protected T Complete_<T>(string hKey, bool removeTask = true)
        {
            // The cached entry is read as Task<T>, so T here must match the T given to Begin_ for
            // the same key.
            var op = CrsHelper.CrsGetData<Task<T>>(MemoryCache.Default, hKey);

            // A missing key covers an unknown key, one already removed, or one that expired from
            // the cache.
            if (op == null)
                throw new ArgumentException("Запрошенная задача не найдена.");

            // IsCompleted is true for success, fault and cancellation alike, so a faulted task is
            // handled inside this branch.
            if (op.IsCompleted)
            {
                if (removeTask)
                    MemoryCache.Default.Remove(hKey);

                // Flatten merges nested AggregateExceptions into one level before rethrowing.
                if (op.IsFaulted)
                    throw op.Exception.Flatten();

                // For a cancelled task, reading Result throws.
                return op.Result;
            }
            if (op.IsFaulted) //Во время выполнения операции произошла ошибка
            {
                MemoryCache.Default.Remove(hKey);
                throw op.Exception;
            }

            // A task still running returns default(T), which is null for reference types and
            // cannot be told apart from a real null result.
            return default(T);
        }

        /// <summary>
        /// Удалить задачу (Task) из глобального кэша системы
        /// </summary>
        protected void RemoveTask_(string hTask)
        {
            MemoryCache.Default.Remove(hTask);
        }
		
        protected override void OnError(DomainServiceErrorInfo errorInfo)
        {
            try
            {
                // base.OnError is always called, even when logging fails.
                CrsHelper.WriteException(Log, errorInfo.Error);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            base.OnError(errorInfo);
        }

		#endregion

        #region Перегрезка операций DomainService

        // ReSharper disable ExceptionNotDocumentedOptional
        public override IEnumerable Query(QueryDescription queryDescription, out IEnumerable<ValidationResult> validationErrors, out int totalCount)
        {
            try
            { 
                return base.Query(queryDescription, out validationErrors, out totalCount); 
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown unchanged with "throw", which keeps
                // its stack trace.
                HandleError(ex); throw;
            }
        }

        public override object Invoke(InvokeDescription invokeDescription, out IEnumerable<ValidationResult> validationErrors)
        {
            try
            {
                return base.Invoke(invokeDescription, out validationErrors);
            }
            catch (Exception ex)
            {
                HandleError(ex); throw;
            }
        }

        #endregion
    }
}
