// Stand-in for Xamarin.Essentials (Permissions, DeviceInfo): denied until requested; a request is printed and granted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        static readonly HashSet<Type> granted = new HashSet<Type>();

        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (granted)
                return Task.FromResult(granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>
        /// Every request is granted at once without a prompt. The real call asks the user and can
        /// return Denied or another status.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (granted)
            {
                if (granted.Add(typeof(TPermission)))
                    Console.Out.WriteLine(">> permission: " + typeof(TPermission).Name + " granted");
            }
            return Task.FromResult(PermissionStatus.Granted);
        }
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// This is always Android here. The real value is the platform the app is running on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
