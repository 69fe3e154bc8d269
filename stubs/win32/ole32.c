/*
 * Stand-in for Windows' ole32.dll: the calls made here. CoRegisterMessageFilter keeps one message filter per
 * thread, as COM does per apartment. CoCreateInstance is the call Mono makes to create an object whose class
 * derives from a [ComImport] class (the Office stand-in's objects): it answers a new minimal IUnknown per
 * object, never freed, whose QueryInterface knows IID_IUnknown only. CoInitialize lets a program load this
 * library before its first such object (Mono's own call is not looked for beside the program).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_POINTER ((int32_t)0x80004003)

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct unknown unknown;
typedef struct {
    int32_t (*QueryInterface)(unknown *self, const GUID *iid, void **out);
    uint32_t (*AddRef)(unknown *self);
    uint32_t (*Release)(unknown *self);
} unknownVtbl;
struct unknown { const unknownVtbl *vtbl; uint32_t refs; };

static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

static int32_t queryInterface(unknown *self, const GUID *iid, void **out)
{
    if (out == NULL)
        return E_POINTER;
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) != 0) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    *out = self;
    return S_OK;
}

static uint32_t addRef(unknown *self)
{
    return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t release(unknown *self)
{
    return __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static const unknownVtbl vtbl = { queryInterface, addRef, release };

int32_t CoInitialize(void *reserved)
{
    return S_OK;
}

int32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    unknown *object = calloc(1, sizeof(unknown));
    object->vtbl = &vtbl;
    return queryInterface(object, iid, out);
}

static __thread unknown *messageFilter;

int32_t CoRegisterMessageFilter(unknown *filter, unknown **previous)
{
    if (filter != NULL)
        filter->vtbl->AddRef(filter);
    if (previous != NULL)
        *previous = messageFilter;
    else if (messageFilter != NULL)
        messageFilter->vtbl->Release(messageFilter);
    messageFilter = filter;
    return S_OK;
}
