/*
 * Exercises the generic Factory<T> with small nested types, one set per behaviour: registered
 * instances, implementor types, constructor injection for concrete classes, the
 * DefaultImplementation attribute, the IFactoryRestrictSingleton marker and constructor cycles.
 * Each test works on its own interface or class, so registrations made through the static
 * Factory<T> calls in one test do not reach another.
 */
using System;
using BraneDor.Core.Utilities;
using Xunit;

namespace Security.Tests
{
    public class FactoryTests
    {
        /// <summary>
        /// Two implementors let the test show that a second registration replaces the first.
        /// </summary>
        public interface IRegistered { }
        public class Registered : IRegistered { }
        public class OtherRegistered : IRegistered { }

        public interface IByImplementor { }
        public class ByImplementor : IByImplementor { }
        public class OtherImplementor : IByImplementor { }

        public class Dependency { }
        /// <summary>
        /// This class has no parameterless constructor, so Create must build a Dependency to call
        /// it.
        /// </summary>
        public class NeedsDependency
        {
            public NeedsDependency(Dependency dependency) { Dependency = dependency; }
            public Dependency Dependency { get; private set; }
        }

        /// <summary>
        /// Nothing is registered for IDefaulted; the attribute alone names the type that Create
        /// builds.
        /// </summary>
        [DefaultImplementation(typeof(Defaulted))]
        public interface IDefaulted { }
        public class Defaulted : IDefaulted { }

        /// <summary>
        /// The marker interface makes both Singleton and Instance throw InvalidOperationException
        /// for this type.
        /// </summary>
        public interface IRestricted : IFactoryRestrictSingleton { }
        public class Restricted : IRestricted { }

        /// <summary>
        /// Each constructor needs the other, so building either would recurse without end; the
        /// factory reports this as FactoryCircularReferenceException instead.
        /// </summary>
        public class CycleA { public CycleA(CycleB b) { } }
        public class CycleB { public CycleB(CycleA a) { } }

        public interface IUnresolved { }

        [Fact]
        public void RegisteredInstanceIsReturnedUntilReplaced()
        {
            var first = new Registered();
            Factory<IRegistered>.Instance(first);
            Assert.Same(first, Factory<IRegistered>.Create());
            Assert.Same(first, Factory<IRegistered>.Singleton);

            var second = new OtherRegistered();
            // The object overload checks the type at run time: a string does not implement
            // IRegistered and gives ArgumentException.
            Factory<IRegistered>.Instance((object)second);
            Assert.Same(second, Factory<IRegistered>.Singleton);
            Assert.Throws<ArgumentException>(() => Factory<IRegistered>.Instance((object)"text"));
        }

        [Fact]
        public void ImplementorCreatesNewInstancesAndCanBeChanged()
        {
            Factory<IByImplementor>.Implementor<ByImplementor>();
            var a = Factory<IByImplementor>.Create();
            Assert.IsType<ByImplementor>(a);
            Assert.NotSame(a, Factory<IByImplementor>.Create());

            Factory<IByImplementor>.Implementor(typeof(OtherImplementor));
            Assert.IsType<OtherImplementor>(Factory<IByImplementor>.Create());
            // string does not implement IByImplementor, so the Type overload refuses it with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Factory<IByImplementor>.Implementor(typeof(string)));
        }

        [Fact]
        public void ConcreteTypesResolveTheirConstructorArguments()
        {
            var created = Factory<NeedsDependency>.Create();
            Assert.NotNull(created.Dependency);
            // With nothing registered for this concrete type, Singleton returns the same object on
            // repeated reads.
            Assert.Same(Factory<NeedsDependency>.Singleton, Factory<NeedsDependency>.Singleton);
        }

        [Fact]
        public void DefaultImplementationAttributeIsTheLastResort()
        {
            Assert.IsType<Defaulted>(Factory<IDefaulted>.Create());
            // With no registration and no attribute, Create throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Factory<IUnresolved>.Create());
        }

        [Fact]
        public void RestrictedTypesAreNeverSingletons()
        {
            Assert.Throws<InvalidOperationException>(() => Factory<IRestricted>.Singleton);
            Assert.Throws<InvalidOperationException>(() => Factory<IRestricted>.Instance(new Restricted()));
        }

        [Fact]
        public void CircularConstructorsAreReported()
        {
            Factory<CycleA>.Implementor<CycleA>();
            Factory<CycleB>.Implementor<CycleB>();

            var error = Assert.Throws<FactoryCircularReferenceException>(() => Factory<CycleA>.Create());
            Assert.Contains(typeof(CycleA).FullName, error.Message);
            // The message names CycleA and joins the types of the chain with "-->".
            Assert.Contains("-->", error.Message);
        }
    }
}
