/*
 * Resolves window names to IView instances from two sources. The first is static methods in the
 * executing assembly tagged with ViewCreatorAttribute; the second is a name-to-Resources-path map
 * read from the JSON asset UI/index. The constructor registers the creators, loads the map, then
 * adopts IView children already under the UIManager canvas whose type name has a creator. Show,
 * GetHandler and TryLoad create missing views through Creat, which tries creators before prefabs.
 * Every view placed in Loaded subscribes to its own disposing signal and removes itself from the
 * cache. ChecksimilarWnd only logs the nearest known names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Collections.Pooled;
using com.ui.uiloader;
using com.syrorel.util;
using com.syrorel.util.toolkit;
using Fastenshtein;
using JetBrains.Annotations;
using log4net;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.ui.uiloader
{
    public sealed class CSharpUILoader : IDisposable, IUILoader
    {
        /// <summary>
        /// A logger is looked up on every access rather than stored.
        /// </summary>
        private ILog Log => LogManager.GetLogger(nameof(CSharpUILoader));
        private PooledDictionary<string, Func<IView>> Creators = new PooledDictionary<string, Func<IView>>();
        [NotNull]
        private PooledDictionary<string, IView> Loaded = new PooledDictionary<string, IView>();
        /// assets/resources/ui/index
        /// 目录下的所有prefabs
        [NotNull]
        private Dictionary<string, string> ResourcePrefabs= new Dictionary<string, string>();

        public const string UIRESOURCE_FLODER = "UI";
        public const string UIRESOURCE_INDEXFILENAME_NOEXT = UIRESOURCE_FLODER + "/index";
        
        public CSharpUILoader(UIManager uimgr)
        {
            UIManager = uimgr;

            // Scans every type's static methods, public and non-public; the pooled result list is
            // released by the using block.
            using (var creatorMethodInfos = Assembly.GetExecutingAssembly().GetTypes()
                       .SelectMany(v => v.GetMethods(BindingFlags.Static | BindingFlags.NonPublic |
                                                     BindingFlags.Public))
                       .Select(v =>
                       {
                           IEnumerable<ViewCreatorAttribute> customAttributes = v.GetCustomAttributes()
                               .Where(v1 => v1 is ViewCreatorAttribute).Cast<ViewCreatorAttribute>();
                           return new
                           {
                               MethodInfo = v,
                               ViewCreatorAttributes = customAttributes
                           };
                       }).Where(v =>
                       {
                           return v.ViewCreatorAttributes != null && v.ViewCreatorAttributes.Count() > 0;
                       }).ToPooledList())
            {
                foreach (var va in creatorMethodInfos)
                {
                    // A method carrying several attributes is registered once under each
                    // attribute's name.
                    foreach (var creatorAttribute in va.ViewCreatorAttributes)
                    {
                        // Without a ViewName, the declaring class name is used, e.g. an unnamed
                        // attribute on a method of class WndShop registers "WndShop".
                        var name = creatorAttribute.ViewName ?? va.MethodInfo.DeclaringType!.Name;
                        if (Creators.ContainsKey(name))
                        {
                            // The error lists only methods whose attribute names the window
                            // explicitly; entries that fell back to the class name have a null
                            // ViewName and do not match here.
                            var detailClassInfoCollector = creatorMethodInfos.Where(v => v.ViewCreatorAttributes.Any(creatorAttribute => creatorAttribute.ViewName == name)).Select(v => v.MethodInfo!.DeclaringType!.Name + '.' + v.MethodInfo.Name).ToList();
                            var detailClassInfo = SerializationExtensions.SerializeToJson( detailClassInfoCollector,null);
                            throw new Exception($"{name} has been used in {detailClassInfo}");
                        }

                        // Only an exact IView return type with no parameters is accepted; a
                        // subtype return fails this check too.
                        if (va.MethodInfo.ReturnType != typeof(IView) ||
                            va.MethodInfo.GetParameters().Length != 0)
                        {
                            throw new Exception("method should like IView Creat()," + $"no param.{va.MethodInfo.DeclaringType!.Name}.{va.MethodInfo.Name}");
                        }

                        // The static method is bound once into a Func<IView>, so later creation
                        // calls avoid reflection.
                        Creators.Add(name, (Func<IView>)va.MethodInfo.CreateDelegate(typeof(Func<IView>)));
                    }
                }

                Log.Debug("following view creators has detected." + Creators.Keys.SerializeToJson(null));
                creatorMethodInfos.Clear();
            }

            var wndPrefabMapPathTextAsset = Resources.Load<TextAsset>(UIRESOURCE_INDEXFILENAME_NOEXT);
            if (wndPrefabMapPathTextAsset == null)
            {
                Log.Warn("index file is missing");
            }
            else
            {
                // The JSON must be an object mapping window names to Resources paths; a literal
                // null throws, and without the file the map stays empty, leaving only creators.
                ResourcePrefabs = JsonSerializer.Deserialize<Dictionary<string, string>>(wndPrefabMapPathTextAsset.text) ??
                                  throw new Exception("json error.");
                Log.Debug("following view prefabs has detected." + ResourcePrefabs.Keys.SerializeToJson(null));
                
            }

            var tfCanvas = UIManager.UICanvas.transform;
            for (var i = 0; i < tfCanvas.childCount; i++)
            {
                var tfChild = tfCanvas.GetChild(i);
                // A wrong name only triggers a warning; the child is still considered below.
                if (!tfChild.name.StartsWith("Wnd"))
                {
                    Log.Warn("detected a child not named with 'Wnd'." + tfChild.name);
                }

                var wndHandler = tfChild.GetComponent<IView>();
                // The cache key is the component's runtime type name, not the GameObject name.
                var wndName = wndHandler!.GetType().Name;
                if (!Creators.Keys.Contains(wndName))
                {
                    Log.Warn("detected a child not design in creator." + wndName);
                    // Such a child stays in the scene untracked, so a later Show of that name goes
                    // through Creat.
                    continue;
                }

                Loaded.Add(wndName, wndHandler);
                // When the view disposes itself, it drops out of Loaded, so the next Show builds a
                // fresh one.
                wndHandler.onDisposingObservable.Subscribe((_) => { Loaded.Remove(wndName); });
            }
             // Forces a blocking collection of generation 0 only, once start-up reflection is
             // done.
             GC.Collect(0, GCCollectionMode.Forced, true);
        }

        public UIManager UIManager { get; private set; }

        public void Dispose()
        {
            // Only the pooled storage is released; views still in Loaded are not disposed here.
            Creators?.Dispose();
            Loaded?.Dispose();
        }

        /// <summary>
        /// Checks the names the loader can create, not which views are currently loaded.
        /// </summary>
        public bool IsContains(string wndname) => WndNames.Any((v) => v == wndname);

        /// <summary>
        /// A name present in both sources appears twice; Creat then uses the creator.
        /// </summary>
        private IEnumerable<string> WndNames => Creators.Keys.Concat(ResourcePrefabs.Keys);

        public void ChecksimilarWnd(string wndname)
        {
             // The comparer orders by distance, then by name, so names at an equal distance are
             // all kept. Take(5) runs before the exact-match filter, so an exact hit leaves at most
             // four suggestions.
             var sortedSet = new SortedSet<(int, string)>(
                 new ComparerAdapter<(int, string)>((tuple, valueTuple) => tuple.Item1 != valueTuple.Item1 ? tuple.Item1 - valueTuple.Item1 : string.CompareOrdinal(tuple.Item2, valueTuple.Item2)));

            foreach (var wnd in WndNames)
            {
                // For example, "WndShip" against "WndShop" gives distance 1.
                var diff = Levenshtein.Distance(wndname, wnd);
                // Identical (distance, name) pairs collapse in the set, so a name from both
                // sources is kept once.
                sortedSet.Add((diff, wnd));
            }

            Log.Debug("found out the similar result is" + sortedSet.Take(5).Where(v => v.Item1!=0).Select(v => $"({v.Item1},{v.Item2})").SerializeToJson(null));
        }
        public void Show(string wndname, string memberName = "",
            string sourceFilePath = "",
            int sourceLineNumber = 0)
        {
            if (!Loaded.TryGetValue(wndname, out var wnd))
            {
                // A name unknown to both sources makes Creat throw, so Show fails rather than
                // doing nothing.
                wnd = CreatAndAddToLoaded(wndname);
            }

            wnd.Show();
        }

        public void Hide(string wndname, string memberName = "",
            string sourceFilePath = "",
            int sourceLineNumber = 0)
        {
            // Hide never creates a view; a window that is not loaded is silently ignored.
            if (Loaded.TryGetValue(wndname, out var wnd))
            {
                wnd.Hide();
            }
        }

        public void TryLoad(IEnumerable<string> wndnames)
        {
            foreach (var wndname in wndnames)
            {
                // Unlike Show, unknown or already loaded names are skipped without error.
                if (Loaded.ContainsKey(wndname) ||
                    !WndNames.Contains(wndname))
                {
                    continue;
                }

                CreatAndAddToLoaded(wndname);
            }
        }

        public void Unload(IEnumerable<string> wndnames)
        {
            IView outV = default;
            foreach (var wndname in wndnames)
            {
                // Removing first means the view's own disposing handler later finds nothing left
                // to remove.
                if (Loaded.Remove(wndname, out outV))
                {
                    outV!.Dispose();
                }
            }
        }

        public IView GetHandler(string wndname)
        {
            if (!Loaded.TryGetValue(wndname, out var ret))
            {
                Log.Warn("cause loading " + wndname);
                // Unknown names throw before any load attempt, so TryLoad below only sees names it
                // can build.
                if (!IsContains(wndname))
                {
                    throw new Exception("not contains " + wndname);
                }

                TryLoad(wndname.WarpAsOneElementEnumerable());
            }

            // TryLoad returns nothing, so the cache is read again to fetch the result.
            if (Loaded.TryGetValue(wndname, out ret))
            {
                return ret;
            }
            else
            {
                throw new InvalidOperationException("unknown exception");
            }
        }

        private IView Creat(string wndname)
        {
            // Creators take priority over prefab entries with the same name.
            if (Creators.TryGetValue(wndname, out var func))
            {
                return func.Invoke();
            }

            if (ResourcePrefabs.TryGetValue(wndname, out var filename))
            {
                // The map value is a Resources path without extension.
                var uiPrefab = Resources.Load(filename);

                void throwIfResourceLoadedFail(string filename)
                {
                    // Removing the entry means later requests for this name end with the plain
                    // "not contains" error instead of retrying the load.
                    ResourcePrefabs.Remove(wndname);
                    var error = $"{wndname}-{filename} not valid.i don't use it anymore.";
                    Log.Error(error);
                    throw new Exception(error);
                }

                if (uiPrefab != null)
                {
                    // The parent comes from UIManager.Instance, not from the UIManager passed to
                    // the constructor.
                    if (Object.Instantiate(uiPrefab,
                            UIManager.Instance.UICanvas.transform) is not GameObject
                        go)
                    {
                        throwIfResourceLoadedFail(filename);
                    }
                    else
                    {
                        var view = go.GetComponent<IView>();
                        if (view == null)
                        {
                            // A prefab root without an IView gets the standard view, whose Awake
                            // then binds controls by name.
                            view = go.AddComponent<StandardViewMonoBehaviour>();
                        }

                        return view;
                    }
                }
                else
                {
                    throwIfResourceLoadedFail(filename);
                }
            }

            // Reached only when the name is in neither source.
            throw new Exception("not contains " + wndname);
        }

        private IView CreatAndAddToLoaded(string wndname)
        {
            var v = Creat(wndname);
            // Add rejects an existing key, so callers check Loaded before calling this.
            Loaded.Add(wndname, v);
            v.onDisposingObservable.Subscribe((_) => { Loaded.Remove(wndname); });
            return v;
        }
    }
}
