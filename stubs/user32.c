/* Stand-in for Windows' user32.dll under Mono on Linux (native half).
 *
 * Mono resolves DllImport( "user32.dll" ) to libuser32.so beside the calling assembly. Each export
 * below forwards to the static method of the same name in Stubs.User32 (User32.cs, in Stubs.dll
 * beside this library), through Mono's embedding API, which /usr/bin/mono exports. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

void *mono_domain_get( void );
void *mono_domain_assembly_open( void *domain, const char *name );
void *mono_assembly_get_image( void *assembly );
void *mono_class_from_name( void *image, const char *name_space, const char *name );
void *mono_class_get_method_from_name( void *klass, const char *name, int param_count );
void *mono_runtime_invoke( void *method, void *obj, void **params, void **exc );
void *mono_object_unbox( void *obj );
void mono_print_unhandled_exception( void *exc );
void *mono_threads_enter_gc_unsafe_region( void **stackdata );
void mono_threads_exit_gc_unsafe_region( void *cookie, void **stackdata );

typedef struct { int x; int y; } POINT;

static void *s_class;

/* Calls Stubs.User32.name with the given arguments and returns its IntPtr result. The calling
 * thread is inside a P/Invoke, so it enters Mono's GC-unsafe mode for the call. */
static intptr_t call( const char *name, int count, void **args )
{
	void *stackdata;
	void *cookie = mono_threads_enter_gc_unsafe_region( &stackdata );
	if ( !s_class )
	{
		Dl_info info;
		char path[ 4096 ];
		dladdr( ( void * )call, &info );
		snprintf( path, sizeof( path ) - 16, "%s", info.dli_fname );
		strcpy( strrchr( path, '/' ) + 1, "Stubs.dll" );
		s_class = mono_class_from_name( mono_assembly_get_image( mono_domain_assembly_open( mono_domain_get(), path ) ), "Stubs", "User32" );
	}
	void *exc = NULL;
	void *ret = mono_runtime_invoke( mono_class_get_method_from_name( s_class, name, count ), NULL, args, &exc );
	intptr_t result = 0;
	if ( exc )
	{
		mono_print_unhandled_exception( exc );
	}
	else
	{
		result = *( intptr_t * )mono_object_unbox( ret );
	}
	mono_threads_exit_gc_unsafe_region( cookie, &stackdata );
	return result;
}

int RegisterWindowMessage( const char *s )
{
	void *args[] = { &s };
	return ( int )call( "RegisterWindowMessage", 1, args );
}

/* One export serves every managed SendMessage signature; the managed side reads an int wParam
 * from the low half only. */
intptr_t SendMessage( intptr_t h, int msg, intptr_t w, intptr_t l )
{
	void *args[] = { &h, &msg, &w, &l };
	return call( "SendMessage", 4, args );
}

int PostMessage( intptr_t h, int msg, intptr_t w, intptr_t l )
{
	void *args[] = { &h, &msg, &w, &l };
	return ( int )call( "PostMessage", 4, args );
}

uint32_t GetMessagePos( void )
{
	return ( uint32_t )call( "GetMessagePos", 0, NULL );
}

intptr_t ChildWindowFromPoint( intptr_t parent, POINT pt )
{
	void *args[] = { &parent, &pt.x, &pt.y };
	return call( "ChildWindowFromPoint", 3, args );
}

int GetClassName( intptr_t h, char *buffer, int max )
{
	void *args[] = { &h, &buffer, &max };
	return ( int )call( "GetClassName", 3, args );
}

int ScreenToClient( intptr_t h, POINT *pt )
{
	void *args[] = { &h, &pt };
	return ( int )call( "ScreenToClient", 2, args );
}

int GetKeyState( int vk )
{
	void *args[] = { &vk };
	return ( int )call( "GetKeyState", 1, args );
}

int64_t GetWindowLong( intptr_t h, int index )
{
	void *args[] = { &h, &index };
	return call( "GetWindowLong", 2, args );
}
