using System;
using System.Collections.Generic;
using UnityEngine;
using Raltero.Utils;

namespace Raltero.Api
{
    public interface IStoreService
    {
        event EventHandler<EventArgs> ProductsUpdated;
        event EventHandler<EventArgs> ProductsLoading;

        bool ProductsUpToDate { get; }

        /// <summary>
        /// Gets all products of the specified type.
        /// </summary>
        /// <param name="type">Product type, or RalteroProductType.None for all types</param>
        /// <returns>A dictionary of all services that match the requesting type</returns>
        IEnumerable<IRalteroProduct> GetProducts(RalteroProductType type);

        IEnumerable<IRalteroProduct> GetProducts();

        void GetProduct(string productId, AsyncResultHandler<IRalteroProduct> clientHandler);

        bool IsSaleInProgress { get; }

        long TokenSaleSecondsRemaining { get; }

        bool TokenSaleHasTimer { get; }

        void GetSaleIcon(AsyncResultHandler<Texture2D> clientHandler);

        void PurchaseProduct(string productId, IGameDescriptor gameDescriptor, string origin, AsyncResultHandler clientHandler);

        void PurchaseProduct(string productId, IGameDescriptor gameDescriptor, IPurchaseObserver purchaseObserver);
    }
}
