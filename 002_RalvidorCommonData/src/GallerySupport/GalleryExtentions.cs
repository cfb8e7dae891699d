/*
 * Helper functions for Elegant.Ui galleries and the binding lists behind them. The gallery
 * categories are synchronised with CategoryDescription entries. The Populate helpers empty a
 * BindingList of GalleryValue items, disposing thumbnails and optionally values. Then they let a
 * callback refill the list while change events are suspended. Two LINQ-style extensions fall back
 * to the first or last element when no element matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elegant.Ui;
using Ralvidor.CommonData.GallerySupport;
using System.ComponentModel;

namespace Ralvidor.CommonData.GallerySupport
{
    public static class GalleryExtentions
    {
        /// <summary>
        /// Every thumbnail is disposed and cleared. The value from GetValue is disposed only when
        /// the flag is set and it implements IDisposable. Then the list is emptied.
        /// </summary>
        private static void DisposeGallerySource_<T> (BindingList<T> source, bool DisposeElemnentsEnabled) where T: GalleryValue
        {
            foreach (T item in source)
            {
                var X = ((GalleryValue)item);
                IDisposable Y = X.GetValue() as IDisposable;
                if (DisposeElemnentsEnabled && Y != null)
                {
                    Y.Dispose();
                }
                if (X.Thumbnail != null)
                {
                    X.Thumbnail.Dispose();
                    X.Thumbnail = null;
                }
            }
            source.Clear();
        }

        /// <summary>
        /// устанавливает корректные названия категорий в окне элемента управления Gallery из Elegant.Ui
        /// с учетом существующих и новых категорий
        /// </summary>
        /// <param name="gallery"></param>
        /// <param name="list"></param>
        public static void FillUpdateCategory(Elegant.Ui.Gallery gallery, IEnumerable<CategoryDescription> list)
        {
            // Both loops enumerate list, so it is read more than once.
            if (gallery == null) return;

            //начинаем с того что для каждого объекта CategoryDescription ищем существующие и создаеем любые недостоющие
            foreach (CategoryDescription category in list)
            {
                bool categoryExists = false;
                foreach (Elegant.Ui.GalleryItemCategory cat in gallery.ItemCategories)
                {
                    if (cat.Name == category.Name)
                    {
                        categoryExists = true;
                        break;
                    }
                }

                if (!categoryExists)
                {
                    // New categories start with an empty caption; the second loop then sets the
                    // caption from the description.
                    gallery.ItemCategories.Add(new GalleryItemCategory(category.Name, "", category.Expandable, category.Expanded));
                }
            }

            //далее для каждой существующей категории меняем ее параметры, чтобы они соответствовали
            //CategoryDescription
            foreach (GalleryItemCategory cat in gallery.ItemCategories)
            {
                // Categories that aren't in list are left as they are, and only captions are
                // updated, not Expandable or Expanded.
                CategoryDescription category = list.FirstOrDefault(x => x.Name == cat.Name);
                if (category != null)
                    if (cat.Caption != category.Caption)
                        cat.Caption = category.Caption;
            }
        }

        /// <summary>
        /// обертка для предыдущий функции, чтобы обеспечен был более удобный вызов
        /// </summary>
        /// <param name="gallery"></param>
        /// <param name="list"></param>
        public static void FillCategory(this Elegant.Ui.Gallery gallery, IEnumerable<CategoryDescription> list)
        {
            FillUpdateCategory(gallery, list);
        }

        /// <summary>
        /// The null test works only for reference types. For a value type the default is not null,
        /// so a missed match returns it and the fallback is never used. An empty source gives the
        /// default.
        /// </summary>
        public static TSource FirstOrDefaultOrFirst<TSource> (this IEnumerable<TSource> source, Func<TSource,bool> predicate)
        {
            TSource element = source.FirstOrDefault(predicate); //проверяем соответсивие указанному условию
            if ((element == null) && source.Count() > 0 )
                return source.First();  //если не нашлось, то возвращаем first по умолчанию

            return element;
        }

        public static TSource FirstOrDefaultOrLast<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            TSource element = source.FirstOrDefault(predicate); //проверяем соответсивие указанному условию
            if ((element == null) && source.Count() > 0)
                return source.Last(); //если не нашлось, то возвращаем last по умолчанию

            return element;
        }

        /// <summary>
        /// Events are switched off while the list is emptied and refilled, and ResetBindings then
        /// sends one reset notice instead of one per item.
        /// </summary>
        public static void Populate<T>(this BindingList<T> binding, Action action, bool DisposeElemnentsEnabled = true) where T: GalleryValue
        {
            if (binding == null)
                return;
            try
            {
                binding.RaiseListChangedEvents = false;
                DisposeGallerySource_(binding, DisposeElemnentsEnabled);
                if (action != null)
                    action();
            }
            finally
            {
                binding.RaiseListChangedEvents = true;
                binding.ResetBindings();
            }
        }


        /// <summary>
        /// Same as Populate for two lists at once; a null in either list makes it do nothing, and
        /// one action refills both.
        /// </summary>
        public static void PopulateDouble<T>(BindingList<T> binding1, BindingList<T> binding2, Action action, bool DisposeElemnentsEnabled) where T : GalleryValue
        {
            if (binding1 == null)
                return;
            if (binding2 == null)
                return;
            try
            {
                binding1.RaiseListChangedEvents = false;
                binding2.RaiseListChangedEvents = false;
                DisposeGallerySource_(binding1, DisposeElemnentsEnabled);
                DisposeGallerySource_(binding2, DisposeElemnentsEnabled);
                if (action != null) action();
            }
            finally
            {
                binding1.RaiseListChangedEvents = true;
                binding2.RaiseListChangedEvents = true;
                binding1.ResetBindings();
                binding2.ResetBindings();
            }
        }

        /// <summary>
        /// With no action, this only disposes and empties the list, then sends a single reset
        /// notice.
        /// </summary>
        public static void CleanUp<T>(this BindingList<T> binding, bool DisposeElemnentsEnabled = true) where T : GalleryValue 
        {
            Populate(binding, null, DisposeElemnentsEnabled);
        }
    }
}
