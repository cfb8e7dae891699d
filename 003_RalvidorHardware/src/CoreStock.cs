using Ralvidor.Essentials;
using Ralvidor.Hardware.Protocol;
using System;
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    // уникальный класс для коробки ядер
    public static class CoreStock
    {
        /// <summary>
        /// Compile-time constant; while false, any code branching on it is compiled out and never
        /// runs.
        /// </summary>
        public const bool DebugMode = false;

        // список объектов ядер
        static private List<StockedCoreObject> List;

        /// <summary>
        /// Serialises every access to List, including kill callbacks that arrive from timers on
        /// other threads.
        /// </summary>
        static private object StockLocker = new object();
        // режим стока с управлением. на вход принимает команды и регулирует число ядер, время жизни их до автокилла.
        static public bool ControlledMultiMode { get; set; } = false;

        // возвращает результат сравнения с Single
        public static bool IsSingleMaintainMode(CoreMaintainMode mode)
        {
            // CoreStockDetect defers the choice to the global ControlledMultiMode flag; any other
            // mode is compared directly.
            if (mode == CoreMaintainMode.CoreStockDetect)
                return !ControlledMultiMode;
            else
                return mode == CoreMaintainMode.Single;
        }

        // возвращает результат сравнения с Multi
        public static bool IsMultiMaintainMode(CoreMaintainMode mode)
        {
            // Mirror of IsSingleMaintainMode: for CoreStockDetect exactly one of the two helpers
            // returns true.
            if (mode == CoreMaintainMode.CoreStockDetect)
                return ControlledMultiMode;
            else
                return mode == CoreMaintainMode.Multi;
        }

        // ==========

        // возвращает ядро по имени устройства, если не найдено то null
        internal static CoreBase GetCore(DeviceDescription Desc)
        {

            // спискок не создан, ядра сток не создавал ни одного ядра
            if (List == null)
                return null;

            // пытаемся найти
            StockedCoreObject Obj = GetStockedCoreObject(Desc);
            // Takes no lock of its own; the lookup locks internally, so the core can be removed
            // right after this returns.
            if (Obj != null)
                return Obj.Core;

            return null;
        }

        // обновляет описание из стокового ядра, если нет ядра возвращает ложь
        public static bool UpdateDeviceDescription(DeviceDescription Desc)
        {

            // Lookup matches on all five identity fields of the description, not on the serial
            // number alone.
            StockedCoreObject Obj = GetStockedCoreObject(Desc);
            if (Obj != null)
            {
                CoreBase Core = Obj.Core;
                if (Core != null)
                {
                    // Any query for the description counts as use, so a pending delayed kill is
                    // pushed back.
                    Obj.RestartKillTimer();

                    // обновляем описание устройства исходя из того что мы знаем

                    // ресурс
                    if (Core.Description.Resource != null)
                        Desc.Resource = Core.Description.Resource.Clone() as Resource_Base;
                    else
                        Desc.Resource = null;

                    // статус
                    if (Core.Description.ParamStatus != null)
                        Desc.ParamStatus = Core.Description.ParamStatus.Clone() as InternalParametersStatus;
                    else
                        Desc.ParamStatus = null;

                    // состояние устройства
                    Desc.State = Core.Description.State;

                    // Desc receives clones of Resource and ParamStatus, so the caller can change
                    // them without touching the stocked core.
                    return true;
                }
            }

            return false;
        }

        // получает короткий серийный номер. 3 последних символа
        private static string GetShortSerialNumber(string serialnumber)
        {

            // Returns null for null, blank or strings shorter than three characters; those serials
            // never match anything.
            if (string.IsNullOrWhiteSpace(serialnumber)) return null;
            int length = serialnumber.Length;
            if (length < 3) return null;

            // Example: "FT12ABC" gives "ABC".
            return serialnumber.Substring(length - 3, 3);
        }


        // возвращает ядро по серийному номеру устройства, если не найдено то null
        internal static CoreBase GetCore(string SerialNumber)
        {

            // Only the last three characters are compared, so two devices sharing that suffix
            // resolve to the first one found in List.
            lock (StockLocker)
            {

                // спискок не создан, ядра сток не создавал ни одного ядра
                if (List == null)
                    return null;

                string shortnumber = GetShortSerialNumber(SerialNumber);
                if (string.IsNullOrWhiteSpace(shortnumber)) return null;


                StockedCoreObject Obj = null;
                foreach (StockedCoreObject next_stocked_service in List)
                    if (next_stocked_service.Core != null)
                    {
                        // Stocked cores whose driver serial is null or too short are skipped
                        // rather than treated as a match.
                        string driverShortNumber = GetShortSerialNumber(next_stocked_service.Core.Description.DriverSerialNumber);
                        if (!string.IsNullOrWhiteSpace(driverShortNumber))
                        {
                            if (shortnumber == driverShortNumber)
                            {
                                Obj = next_stocked_service;
                                break;
                            }
                        }
                    }

                if (Obj != null)
                    return Obj.Core;

            }

            return null;
        }

        // возвращает стоковый объект, если ядра нет или отключено то null
        internal static StockedCoreObject GetStockedCoreObject(DeviceDescription Desc)
        {
            // Monitor locks are re-entrant, so callers already holding StockLocker (Update,
            // Remove) can call this without deadlock.
            lock (StockLocker)
            {
                // спискок не создан, ядра сток не создавал ни одного ядра
                if (List == null)
                    return null;

                // пытаемся найти
                foreach (StockedCoreObject s in List)
                    if (s.Core != null)
                        if ((Desc.HardwareClass == s.Core.Description.HardwareClass) &&
                            (Desc.ProtocolClass == s.Core.Description.ProtocolClass) &&
                            (Desc.DriverName == s.Core.Description.DriverName) &&
                            (Desc.Address == s.Core.Description.Address) &&
                            (Desc.DriverSerialNumber == s.Core.Description.DriverSerialNumber))
                            return s;
            }

            // не нашли
            return null;
        }

        // ==========

        // обновляет описание устройства исходя из стокового ядра (если есть)
        // если нельзя то ложь
        // устанавливает новое ядро в список если не нашли (должно возвращать истину)

        // ClearPacketListEnabled - это правило должен соблюдать любой АПИ 3-го уровня. после обращения сбрасывать
        // пакет лист. А любой 2-й уровень может выбирать это правило и тогда никогда его не обривать. плохое решение.
        // но пока нельзя сделать неудобно. и обоснованно
        internal static bool Update(CoreBase Core, bool ClearPacketListEnabled)
        {

            // A null core is rejected before List is created, so List stays null until the first
            // real core arrives.
            if (Core == null)
                return false;

            lock (StockLocker)
            {

                // создаем лист если нет
                if (List == null)
                    List = new List<StockedCoreObject>();

                // выбираем ядро из списка
                StockedCoreObject Obj = GetStockedCoreObject(Core.Description);

                // если сток есть - запрещаем убивать
                if (Obj != null)
                    Obj.PreventKillTimer();
                else // если стока нет добавляем
                    List.Add(new StockedCoreObject(Core));

                // The packet list is cleared only when ClearPacketListEnabled is set, both for new
                // and already stocked cores.
                if (ClearPacketListEnabled)
                    Core.ClearPacketList(-1);
            }
            return true;
        }

        // kills specified core instantly or by timer. returns false if core does not exist in stock
        public static bool Remove(DeviceDescription Desc, bool InstantKillEnabled)
        {

            lock (StockLocker)
            {
                StockedCoreObject Obj = GetStockedCoreObject(Desc);
                // false tells the caller the description matched no stocked core, so there was
                // nothing to schedule or kill.
                if (Obj == null)
                    return false;


                if (InstantKillEnabled)
                {
                    KillCore(Obj);
                }
                else
                {
                    // Delayed removal: the core survives 60000 ms (one minute) unless Update or
                    // UpdateDeviceDescription cancels or restarts the timer.
                    Obj.StartKillTimer(KillCore, 60000);
                }
            }

            return true;
        }

        // kills specified core and removes it from the stock
        internal static void KillCore(StockedCoreObject Obj)
        {
            lock (StockLocker)
            {
                if (Obj != null)
                    if (Obj.Core != null)
                    {
                        // The timer is stopped first so a pending delayed kill cannot run a second
                        // time on a core already being destroyed.
                        Obj.PreventKillTimer();

                        Obj.Core.Disconnect();

                        // Destroy gets false here but true in the KillAll methods.
                        Obj.Core.Destroy(false);
                        List.Remove(Obj);
                    }
            }
        }

        // kills all core objects in the stock
        public static void KillAll()
        {
            // Every timer is stopped before any core is destroyed, so no timer callback re-enters
            // KillCore while the list is being torn down.
            lock (StockLocker)
            {
                if (List != null)
                {
                    foreach (StockedCoreObject Obj in List)
                        Obj.PreventKillTimer();

                    foreach (StockedCoreObject Obj in List)
                    {
                        Obj.Core.Disconnect();
                        Obj.Core.Destroy(true);
                    }
                    // Clearing after the loop avoids modifying List while foreach is enumerating
                    // it.
                    List.Clear();
                }
            }
        }

        // kills all core objects in the stock with specified ProtocolClassID
        public static void KillAll(ProtocolClassID protocolClass)
        {
            lock (StockLocker)
            {
                if (List != null)
                {
                    // Matching objects are collected and removed afterwards because List cannot be
                    // changed inside its own foreach.
                    List<StockedCoreObject> removeList = new List<StockedCoreObject>();
                    foreach (StockedCoreObject Obj in List)
                    {
                        if (Obj.Conforms(protocolClass))
                            Obj.PreventKillTimer();
                    }

                    foreach (StockedCoreObject Obj in List)
                        if (Obj.Conforms(protocolClass))
                        {
                            Obj.Core.Disconnect();
                            Obj.Core.Destroy(true);
                            removeList.Add(Obj);
                        }

                    List.RemoveAll((x) =>
                    {
                        return removeList.Contains(x);
                    });
                }
            }
        }

        // gets true if there is some core object in the stock
        public static bool KillAllRequired
        {
            // True when at least one core is stocked; false when List was never created or is
            // empty.
            get
            {
                lock (StockLocker)
                {

                    // если список не создан или пуст, киллать нет нужды
                    if ((List != null) && (List.Count > 0))
                        return true;

                    return false;
                }
            }
        }
    }
}
