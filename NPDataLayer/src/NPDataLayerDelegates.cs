/*
 * Declares callback signatures: one taking NPItemTypes, handlers taking the NPDataLayer with item
 * or item-group event args, a progress report keyed by a Guid with a double, and a worker routine
 * taking the layer, the worker and an untyped object.
 */
using System;
using System.Runtime.InteropServices;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.Photos
{
    public delegate void NPItemTypesUpdated(NPItemTypes npItemTypes);
    public delegate void NPItemsHandler(NPDataLayer dataLayer, NPNewItemEventArgs args);
    public delegate void NPItemGroupsHandler(NPDataLayer dataLayer, NPNewItemGroupEventArgs args);
    public delegate void NPProgressHandler(Guid guidGetItems, double fProgress);
    public delegate void NPWorkerThreadImpl(NPDataLayer spDataLayer, NPDataLayerWorker spDataLayerWorker, object objData);
}
