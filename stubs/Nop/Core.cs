// Stand-in of the host platform's Nop.Core: only the types and members that the plug-in uses.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IStoreContext
    {
        int ActiveStoreScopeConfiguration { get; }
    }

    public interface IWorkContext
    {
        Customer CurrentCustomer { get; set; }
    }

    /// <summary>
    /// The single store of the stand-in host: its scope is always "all stores" (0)
    /// </summary>
    public class StoreContext : IStoreContext
    {
        public int ActiveStoreScopeConfiguration => 0;
    }

    public class WorkContext : IWorkContext
    {
        public Customer CurrentCustomer { get; set; }
    }
}

namespace Nop.Core.Caching
{
    public interface IStaticCacheManager
    {
    }

    public class StaticCacheManager : IStaticCacheManager
    {
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
    }

    public static class CustomerExtensions
    {
        /// <summary>
        /// A customer of the stand-in host is a guest until it has an e-mail
        /// </summary>
        public static bool IsGuest(this Customer customer)
        {
            return string.IsNullOrEmpty(customer.Email);
        }
    }
}

namespace Nop.Core.Domain.Logging
{
    public enum LogLevel
    {
        Debug = 10,
        Information = 20,
        Warning = 30,
        Error = 40,
        Fatal = 50
    }
}

namespace Nop.Core.Domain.Messages
{
    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
    }

    public class MessageTemplatesSettings : Configuration.ISettings
    {
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public string CustomOrderNumber { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public ICollection<OrderNote> OrderNotes { get; set; } = new List<OrderNote>();
    }

    public class OrderNote : BaseEntity
    {
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public enum OrderStatus
    {
        Pending = 10,
        Processing = 20,
        Complete = 30,
        Cancelled = 40
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>
    /// Gives the host's services to code that is not created by dependency injection
    /// </summary>
    public class EngineContext
    {
        private readonly IServiceProvider _serviceProvider;

        public EngineContext(IServiceProvider serviceProvider)
        {
            this._serviceProvider = serviceProvider;
        }

        public static EngineContext Current { get; set; }

        public T Resolve<T>()
        {
            return _serviceProvider.GetRequiredService<T>();
        }
    }
}
