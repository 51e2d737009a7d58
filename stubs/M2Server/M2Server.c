/*
 * M2Server.c - a plain STAND-IN for the game server (the host) that loads MirPlugin.dll.
 * It is not the server itself. It only exports, with the names and argument lists that
 * src/OutDLL.cs declares, the host functions the plug-in calls, plus a few Host_* driver
 * functions of its own for the tests and for examples/Host.
 *
 * Build: gcc -shared -fPIC -O1 -Wall -o libM2Server.exe.so M2Server.c
 * Mono resolves [DllImport("M2Server.exe")] to libM2Server.exe.so beside MirPlugin.dll.
 *
 * Marshalling (Mono, Linux x86_64): C# string parameters arrive as UTF-8 char*; a C# string
 * result or `out string` is freed by Mono with free(), so those get malloc'd copies.
 * C# bool is a 4-byte int. Delegates are plain C function pointers.
 *
 * Players: each player has two ability records of 64 ints (256 bytes, zeroed):
 * TBaseObject_Ability -> the base record, TBaseObject_WAbility -> the working record.
 * Host_Recalc (and TBaseObject_RecalcAbilitys, the host's own) copies base to working, then
 * calls the StopRecalcAbilitys hook.
 *
 * Worn item block (TSmartObject_UseItems): 13 slots x 64 bytes, zeroed. Layout of a slot,
 * as the plug-in's config (sp_*) describes it:
 *   offset  0: int   item index (1-based, 0 = empty slot)
 *   offset  4: short new values[8]
 *   offset 20: short inlays[4]
 *   offset 28: 3 x { int ValueIndex; int Type; int Value; }   (12 bytes each, ends at 64)
 */
#define _POSIX_C_SOURCE 200809L
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ABILITY_INTS 64
#define ITEM_SLOTS 13
#define ITEM_SLOT_LEN 64
#define MAX_PARAMS 10

/* ---- callback types (src/Delegate.cs, src/StructDelegate.cs) ---- */
typedef const char *S;
typedef int (*ExecuteUserCmd)(void *npc, void *play, void *base, int code,
    S r1, S r2, S r3, S r4, S r5, S r6, S r7, S r8, S r9, S r10,
    S s1, int n1, S s2, int n2, S s3, int n3, S s4, int n4, S s5, int n5,
    S s6, int n6, S s7, int n7, S s8, int n8, S s9, int n9, S s10, int n10);
typedef int (*OutUserCmd)(const char *cmd);
typedef int (*ObjectAction)(void *obj);
typedef int (*AttackActionMagic)(void *obj, void *attackObj, int x, int y,
    unsigned char dir, short magicId, int damage);
typedef void (*MenuClick)(void);

/* ---- growable text ---- */
typedef struct { char *s; size_t len, cap; int n; } Buf;

static void buf_add(Buf *b, const char *s, size_t n)
{
    if (b->len + n + 1 > b->cap) {
        size_t cap = b->cap ? b->cap : 64;
        while (b->len + n + 1 > cap) cap *= 2;
        b->s = realloc(b->s, cap);
        b->cap = cap;
    }
    memcpy(b->s + b->len, s, n);
    b->len += n;
    b->s[b->len] = '\0';
}

static void log_add(Buf *b, const char *s)   /* entries joined by '\n' */
{
    if (b->n++ > 0) buf_add(b, "\n", 1);
    buf_add(b, s ? s : "", s ? strlen(s) : 0);
}

static void buf_clear(Buf *b) { free(b->s); memset(b, 0, sizeof *b); }

static char *dup_or_empty(const char *s) { return strdup(s ? s : ""); }

/* ---- players and NPCs ---- */
typedef struct { char *name; char *text; int num; } Var;

typedef struct {
    char *name;
    unsigned char race;
    char *ip;
    Var *vars;
    int nvars, capvars;
    Buf labels, messages;
    int hp_gained, mp_gained;
    int ability[ABILITY_INTS];       /* base record */
    int wability[ABILITY_INTS];      /* working record */
    unsigned char use_items[ITEM_SLOTS * ITEM_SLOT_LEN];
} Player;

typedef struct { const char *name; } Npc;
static Npc function_npc = { "FunctionNPC" };
static Npc robot_npc = { "RobotNPC" };

static int is_text_var(const char *name)
{
    int c = toupper((unsigned char)name[0]);
    return c == 'S' || c == 'P';
}

/* "<$str(NAME)>" -> NAME (malloc'd); any other name is copied as is. */
static char *unwrap_name(const char *name)
{
    size_t n = name ? strlen(name) : 0;
    if (n >= 8 && strncasecmp(name, "<$str(", 6) == 0 && strcmp(name + n - 2, ")>") == 0)
        return strndup(name + 6, n - 8);
    return dup_or_empty(name);
}

static Var *find_var(Player *p, const char *name)
{
    for (int i = 0; i < p->nvars; i++)
        if (strcasecmp(p->vars[i].name, name) == 0) return &p->vars[i];
    return NULL;
}

static void set_var(Player *p, const char *name, const char *text, int num)
{
    Var *v = find_var(p, name);
    if (!v) {
        if (p->nvars == p->capvars) {
            p->capvars = p->capvars ? p->capvars * 2 : 16;
            p->vars = realloc(p->vars, p->capvars * sizeof *p->vars);
        }
        v = &p->vars[p->nvars++];
        v->name = strdup(name);
        v->text = NULL;
    }
    free(v->text);
    if (is_text_var(name)) { v->text = dup_or_empty(text); v->num = 0; }
    else { v->text = strdup(""); v->num = num; }
}

/* malloc'd text of a variable; numbers printed as decimal, unset -> "" or "0" */
static char *var_text(Player *p, const char *name)
{
    Var *v = find_var(p, name);
    char num[16];
    if (is_text_var(name)) return dup_or_empty(v ? v->text : "");
    snprintf(num, sizeof num, "%d", v ? v->num : 0);
    return strdup(num);
}

/* Expands every "<$...>": <$USERNAME> -> name, <$STR(NAME)> -> variable; others stay. */
static char *expand(Player *p, const char *text)
{
    Buf b = { 0 };
    const char *s = text ? text : "";
    buf_add(&b, "", 0);
    while (*s) {
        const char *open = strstr(s, "<$");
        const char *close = open ? strchr(open + 2, '>') : NULL;
        if (!close) { buf_add(&b, s, strlen(s)); break; }
        buf_add(&b, s, open - s);
        const char *in = open + 2;
        size_t n = close - in;
        if (p && n == 8 && strncasecmp(in, "USERNAME", 8) == 0) {
            buf_add(&b, p->name, strlen(p->name));
        } else if (p && n > 5 && strncasecmp(in, "STR(", 4) == 0 && in[n - 1] == ')') {
            char *name = strndup(in + 4, n - 5);
            char *val = var_text(p, name);
            buf_add(&b, val, strlen(val));
            free(val);
            free(name);
        } else {
            buf_add(&b, open, close + 1 - open);
        }
        s = close + 1;
    }
    return b.s;
}

/* ---- native default handlers: what the host had installed before the plug-in ---- */
static int prev_code = -1;
static int calls_action, calls_condition, calls_login, calls_ghost, calls_recalc;

static int default_process(int code, int *counter) { prev_code = code; (*counter)++; return 1; }

static int default_action(void *npc, void *play, void *base, int code,
    S r1, S r2, S r3, S r4, S r5, S r6, S r7, S r8, S r9, S r10,
    S s1, int n1, S s2, int n2, S s3, int n3, S s4, int n4, S s5, int n5,
    S s6, int n6, S s7, int n7, S s8, int n8, S s9, int n9, S s10, int n10)
{
    return default_process(code, &calls_action);
}

static int default_condition(void *npc, void *play, void *base, int code,
    S r1, S r2, S r3, S r4, S r5, S r6, S r7, S r8, S r9, S r10,
    S s1, int n1, S s2, int n2, S s3, int n3, S s4, int n4, S s5, int n5,
    S s6, int n6, S s7, int n7, S s8, int n8, S s9, int n9, S s10, int n10)
{
    return default_process(code, &calls_condition);
}

static int default_load_cmd(const char *cmd)
{
    if (cmd && strcasecmp(cmd, "sendmsg") == 0) return 100;
    if (cmd && strcasecmp(cmd, "checklevel") == 0) return 101;
    return -1;
}

static int default_login(void *obj) { calls_login++; return 1; }
static int default_ghost(void *obj) { calls_ghost++; return 1; }
static int default_recalc(void *obj) { calls_recalc++; return 1; }

static int default_attack(void *obj, void *attackObj, int x, int y,
    unsigned char dir, short magicId, int damage)
{
    return damage;
}

/* ---- hook slots and their Get/Set exports ---- */
static ExecuteUserCmd hook_action = default_action, hook_condition = default_condition;
static OutUserCmd hook_load_action = default_load_cmd, hook_load_condition = default_load_cmd;
static ObjectAction hook_login = default_login, hook_ghost = default_ghost, hook_recalc = default_recalc;
static AttackActionMagic hook_attack = default_attack, hook_magic_attack = default_attack;

#define HOOK(NAME, TYPE, SLOT) \
    TYPE GetHook##NAME(void) { return SLOT; } \
    void SetHook##NAME(TYPE value) { SLOT = value; }

HOOK(QuestActionProcess, ExecuteUserCmd, hook_action)
HOOK(QuestConditionProcess, ExecuteUserCmd, hook_condition)
HOOK(LoadQuestActionCmd, OutUserCmd, hook_load_action)
HOOK(LoadQuestConditionCmd, OutUserCmd, hook_load_condition)
HOOK(UserLogin1, ObjectAction, hook_login)
HOOK(BaseObjectMakeGhost, ObjectAction, hook_ghost)
HOOK(StopRecalcAbilitys, ObjectAction, hook_recalc)
HOOK(ObjectAttack, AttackActionMagic, hook_attack)
HOOK(ObjectMagicAttack, AttackActionMagic, hook_magic_attack)

/* ---- main menu ---- */
typedef struct MenuItem {
    char *caption;
    MenuClick click;
    void *data;
    struct MenuItem **items;
    int count, cap;
} MenuItem;

static MenuItem menu_root;

static MenuItem *menu_insert(MenuItem *parent, int index, const char *caption, MenuClick click, void *data)
{
    if (!parent) return NULL;
    MenuItem *item = calloc(1, sizeof *item);
    item->caption = dup_or_empty(caption);
    item->click = click;
    item->data = data;
    if (parent->count == parent->cap) {
        parent->cap = parent->cap ? parent->cap * 2 : 8;
        parent->items = realloc(parent->items, parent->cap * sizeof *parent->items);
    }
    if (index < 0) index = 0;
    if (index > parent->count) index = parent->count;
    memmove(parent->items + index + 1, parent->items + index, (parent->count - index) * sizeof *parent->items);
    parent->items[index] = item;
    parent->count++;
    return item;
}

static MenuItem *menu(void)
{
    if (!menu_root.caption) {
        menu_root.caption = strdup("");
        menu_insert(&menu_root, 0, "文件(&F)", NULL, NULL);
        MenuItem *tools = menu_insert(&menu_root, 1, "工具(&T)", NULL, NULL);
        menu_insert(&menu_root, 2, "帮助(&H)", NULL, NULL);
        menu_insert(tools, 0, "选项(&O)", NULL, NULL);
    }
    return &menu_root;
}

void *M2Server_TMainMenu_MenuItem(void) { return menu(); }

int M2Server_TMainMenu_MenuItem_Count(void *item) { return item ? ((MenuItem *)item)->count : 0; }

void *M2Server_TMainMenu_MenuItem_Get(void *item, int index)
{
    MenuItem *m = item;
    return m && index >= 0 && index < m->count ? m->items[index] : NULL;
}

char *M2Server_TMainMenu_MenuItem_GetCaption(void *item)   /* host-owned, not freed */
{
    return item ? ((MenuItem *)item)->caption : NULL;
}

void *M2Server_TMainMenu_MenuItem_Insert(void *parent, int index, const char *caption, MenuClick click, void *data)
{
    return menu_insert(parent, index, caption, click, data);
}

void *M2Server_TMainMenu_MenuItem_Add(void *parent, const char *caption, MenuClick click, void *data)
{
    return parent ? menu_insert(parent, ((MenuItem *)parent)->count, caption, click, data) : NULL;
}

/* ---- config ---- */
char *M2Server_TConfig_sEnvirDir(void)
{
    const char *dir = getenv("M2SERVER_ENVIR_DIR");
    return strdup(dir ? dir : "Envir/");
}

/* ---- objects ---- */
char *TBaseObject_sCharName(void *obj) { return dup_or_empty(obj ? ((Player *)obj)->name : ""); }
unsigned char TBaseObject_btRaceServer(void *obj) { return obj ? ((Player *)obj)->race : 0; }
void *TBaseObject_WAbility(void *obj) { return obj ? ((Player *)obj)->wability : NULL; }
void *TBaseObject_Ability(void *obj) { return obj ? ((Player *)obj)->ability : NULL; }
void *TSmartObject_UseItems(void *obj) { return obj ? ((Player *)obj)->use_items : NULL; }
char *TPlayObject_sIPaddr(void *obj) { return dup_or_empty(obj ? ((Player *)obj)->ip : ""); }

void TBaseObject_SysMsg(void *obj, const char *msg, unsigned char fcolor, unsigned char bcolor, int type)
{
    if (obj) log_add(&((Player *)obj)->messages, msg);
}

void TBaseObject_IncHealthSpell(void *obj, int hp, int mp)
{
    if (obj) { ((Player *)obj)->hp_gained += hp; ((Player *)obj)->mp_gained += mp; }
}

void *TUserEngine_FunctionNPC(void) { return &function_npc; }
void *TUserEngine_RobotNPC(void) { return &robot_npc; }

void *TNormNpc_GotoLable(void *npc, void *play, const char *label, int extJmp)
{
    if (play) log_add(&((Player *)play)->labels, label);
    return npc;
}

int TNormNpc_GetVarValue(void *npc, void *play, const char *name, char **sOut, int *nOut)
{
    char *key = unwrap_name(name);
    Var *v = play ? find_var(play, key) : NULL;
    *sOut = dup_or_empty(v && is_text_var(key) ? v->text : "");
    *nOut = v && !is_text_var(key) ? v->num : 0;
    free(key);
    return play != NULL;
}

int TNormNpc_SetVarValue(void *npc, void *play, const char *name, const char *s, int n)
{
    if (!play) return 0;
    char *key = unwrap_name(name);
    set_var(play, key, s, n);
    free(key);
    return 1;
}

char *TNormNpc_GetLineVariableText(void *npc, void *play, const char *text)
{
    static char *last;   /* host-owned: freed on the next call */
    free(last);
    last = expand(play, text);
    return last;
}

/* ---- Host_* driver functions (examples/Host and the tests) ---- */
void *Host_NewPlayer(const char *name, int race, const char *ip)
{
    Player *p = calloc(1, sizeof *p);
    p->name = dup_or_empty(name);
    p->race = (unsigned char)race;
    p->ip = dup_or_empty(ip);
    return p;
}

int Host_Run(void *play, const char *line, int condition)
{
    char *copy = dup_or_empty(line), *tok[MAX_PARAMS + 1] = { 0 }, *sp[MAX_PARAMS];
    int n = 0, np[MAX_PARAMS], result = -1;
    for (char *t = strtok(copy, " \t\r\n"); t && n <= MAX_PARAMS; t = strtok(NULL, " \t\r\n"))
        tok[n++] = t;
    OutUserCmd load = condition ? hook_load_condition : hook_load_action;
    ExecuteUserCmd run = condition ? hook_condition : hook_action;
    int id = n > 0 && load ? load(tok[0]) : -1;
    if (id > 0) {
        const char *r[MAX_PARAMS];
        for (int i = 0; i < MAX_PARAMS; i++) {
            char *end;
            r[i] = tok[i + 1] ? tok[i + 1] : "";
            sp[i] = expand(play, r[i]);
            long v = strtol(sp[i], &end, 10);
            np[i] = (end != sp[i] && *end == '\0') ? (int)v : 0;
        }
        result = run ? (run(&function_npc, play, play, id,
            r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9],
            sp[0], np[0], sp[1], np[1], sp[2], np[2], sp[3], np[3], sp[4], np[4],
            sp[5], np[5], sp[6], np[6], sp[7], np[7], sp[8], np[8], sp[9], np[9]) ? 1 : 0) : 0;
        for (int i = 0; i < MAX_PARAMS; i++) free(sp[i]);
    }
    free(copy);
    return result;
}

char *Host_GetVar(void *play, const char *name)
{
    char *key = unwrap_name(name), *text = play ? var_text(play, key) : strdup("");
    free(key);
    return text;
}

void Host_SetVar(void *play, const char *name, const char *value)
{
    if (!play) return;
    char *key = unwrap_name(name);
    set_var(play, key, value, value ? atoi(value) : 0);
    free(key);
}

char *Host_Labels(void *play) { return dup_or_empty(play ? ((Player *)play)->labels.s : ""); }
char *Host_Messages(void *play) { return dup_or_empty(play ? ((Player *)play)->messages.s : ""); }

void Host_ClearLogs(void *play)
{
    if (play) { buf_clear(&((Player *)play)->labels); buf_clear(&((Player *)play)->messages); }
}

int Host_Gained(void *play, int which)
{
    if (!play) return 0;
    return which == 0 ? ((Player *)play)->hp_gained : ((Player *)play)->mp_gained;
}

int Host_Login(void *play) { return hook_login ? hook_login(play) : 1; }
int Host_Ghost(void *play) { return hook_ghost ? hook_ghost(play) : 1; }

int Host_Recalc(void *play)
{
    if (play) memcpy(((Player *)play)->wability, ((Player *)play)->ability, sizeof ((Player *)play)->ability);
    return hook_recalc ? hook_recalc(play) : 1;
}

void TBaseObject_RecalcAbilitys(void *base) { Host_Recalc(base); }

int Host_Attack(void *attacker, void *target, int magicId, int damage, int magic)
{
    AttackActionMagic hook = magic ? hook_magic_attack : hook_attack;
    return hook ? hook(target, attacker, 0, 0, 0, (short)magicId, damage) : damage;
}

static MenuItem *menu_find(MenuItem *m, const char *caption)
{
    for (int i = 0; i < m->count; i++) {
        MenuItem *found = strcmp(m->items[i]->caption, caption) == 0 ? m->items[i] : menu_find(m->items[i], caption);
        if (found) return found;
    }
    return NULL;
}

int Host_ClickMenu(const char *caption)
{
    MenuItem *item = caption ? menu_find(menu(), caption) : NULL;
    if (!item || !item->click) return 0;
    item->click();
    return 1;
}

int Host_PreviousCalls(const char *hook)
{
    if (!hook) return 0;
    if (strcmp(hook, "QuestActionProcess") == 0) return calls_action;
    if (strcmp(hook, "QuestConditionProcess") == 0) return calls_condition;
    if (strcmp(hook, "UserLogin1") == 0) return calls_login;
    if (strcmp(hook, "BaseObjectMakeGhost") == 0) return calls_ghost;
    if (strcmp(hook, "StopRecalcAbilitys") == 0) return calls_recalc;
    return 0;
}

int Host_PreviousCode(void) { return prev_code; }
