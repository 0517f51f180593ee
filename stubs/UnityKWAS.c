/* Stand-in for the game's native plug-in UnityKWAS: the archive, meshes, clips, nodes and ragdolls of
   the animation engine, the save store with XP, and the licence key check. The archive is a text
   listing, one entry a line: the path, then a .kaf clip's frame count and trigger frames, or a .kmf
   mesh's node names. There is no geometry: vertex and normal buffers are left untouched. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define SEP " \t\r\n"

typedef struct { char path[128]; int frames, ntrig, trig[8], nnodes; char nodes[16][32]; } entry_t;
typedef struct { float pos[3], rot[4], scale[3], ragPos[3], ragRot[4]; int rag; } node_t;
typedef struct { int used, mesh, clip, forward; float speed, frame, last, basePos[3]; node_t nodes[16]; } inst_t;
typedef struct { int id, level, nsurf, surf[16], nsize, size[16]; char type[32], name[64]; float colour[16][4], sizes[16][3]; } krabbit_t;

static entry_t archive[64];
static int nentries = 0;
static int meshes[32], nmeshes = 0;	/* mesh type -> archive entry */
static int clips[64], nclips = 0;	/* clip index -> archive entry */
static inst_t insts[64];

/* ---- archive ---- */

void clearKAF(void) {
	nclips = 0;
	for (int i = 0; i < 64; i++) { insts[i].clip = -1; }
}

void closeDBFS(void) { nentries = 0; nmeshes = 0; clearKAF(); }

/* The archive lies next to the plug-in, as the game's data does */
void openDBFS(const char *name) {
	char path[1024], line[1024];
	Dl_info info;
	dladdr((void *)openDBFS, &info);
	snprintf(path, 512, "%s", info.dli_fname);
	char *slash = strrchr(path, '/');
	snprintf(slash ? slash + 1 : path, 512, "%s", name);
	closeDBFS();
	FILE *f = fopen(path, "r");
	if (!f) { return; }
	while ((nentries < 64) && fgets(line, sizeof(line), f)) {
		entry_t *e = &archive[nentries];
		char *tok = strtok(line, SEP);
		if (!tok) { continue; }
		memset(e, 0, sizeof(*e));
		snprintf(e->path, sizeof(e->path), "%s", tok);
		int kaf = (strstr(e->path, ".kaf") != NULL);
		if ((kaf) && (tok = strtok(NULL, SEP))) { e->frames = atoi(tok); }
		while ((tok = strtok(NULL, SEP))) {
			if ((kaf) && (e->ntrig < 8)) { e->trig[e->ntrig++] = atoi(tok); }
			else if ((!kaf) && (e->nnodes < 16)) { snprintf(e->nodes[e->nnodes++], 32, "%s", tok); }
		}
		nentries++;
	}
	fclose(f);
}

static int findEntry(const char *path) {
	for (int i = 0; i < nentries; i++) {
		if (!strcmp(archive[i].path, path)) { return i; }
	}
	return -1;
}

/* ---- meshes and clips ---- */

int LoadMesh(const char *kmfName) {
	int e = findEntry(kmfName);
	if ((e < 0) || (nmeshes >= 32)) { return -1; }
	for (int i = 0; i < nmeshes; i++) {
		if (meshes[i] == e) { return i; }
	}
	meshes[nmeshes] = e;
	return nmeshes++;
}

/* A new instance of a loaded mesh */
int GetMeshIndex(int meshType) {
	if ((meshType < 0) || (meshType >= nmeshes)) { return -1; }
	for (int i = 0; i < 64; i++) {
		if (insts[i].used) { continue; }
		memset(&insts[i], 0, sizeof(inst_t));
		insts[i].used = 1;
		insts[i].mesh = meshType;
		insts[i].clip = -1;
		insts[i].forward = 1;
		insts[i].speed = 1;
		insts[i].last = -1;
		return i;
	}
	return -1;
}

static inst_t *inst(int i) { return ((i >= 0) && (i < 64) && (insts[i].used)) ? &insts[i] : NULL; }

static entry_t *clipOf(int i) { inst_t *m = inst(i); return ((m) && (m->clip >= 0)) ? &archive[clips[m->clip]] : NULL; }

static node_t *node(int i, int n) { inst_t *m = inst(i); return ((m) && (n >= 0) && (n < 16)) ? &m->nodes[n] : NULL; }

void ClearMeshIndex(int meshIndex) { if (inst(meshIndex)) { insts[meshIndex].used = 0; } }

/* Index of the clip, or -1 when it is not in the archive */
int LoadAni(const char *kafName) {
	int e = findEntry(kafName);
	if ((e < 0) || (nclips >= 64)) { return -1; }
	clips[nclips] = e;
	return nclips++;
}

void setKAFAni(int meshIndex, int aniIndex, float blendStr, int blendIt, int blendFrame) {
	inst_t *m = inst(meshIndex);
	if ((!m) || (aniIndex < 0) || (aniIndex >= nclips)) { return; }
	m->clip = aniIndex;
	m->frame = 0;
	m->last = -1;
}

void setKAFFrame(int meshIndex, int frame) { if (inst(meshIndex)) { insts[meshIndex].frame = frame; } }
void setKAFForward(int meshIndex, int playForward) { if (inst(meshIndex)) { insts[meshIndex].forward = playForward; } }
float getAniSpeed(int meshIndex) { return inst(meshIndex) ? insts[meshIndex].speed : 0; }
void setAniSpeed(int meshIndex, float speed) { if (inst(meshIndex)) { insts[meshIndex].speed = speed; } }
float getAniDuration(int meshIndex) { entry_t *c = clipOf(meshIndex); return c ? c->frames / 30.0f : 0; }

/* Advances the frame from the time given in milliseconds, 30 frames a second times the speed */
int updateAni(int meshType, int meshIndex, float inTime, int *frameNum, int *endFrame, void *verts, void *norms) {
	inst_t *m = inst(meshIndex);
	entry_t *c = clipOf(meshIndex);
	if ((!c) || (c->frames < 1)) { return 0; }
	if (m->last >= 0) {
		float step = (inTime - m->last) / 1000.0f * 30.0f * m->speed;
		m->frame = fmodf(m->frame + (m->forward ? step : -step), c->frames);
		if (m->frame < 0) { m->frame += c->frames; }
	}
	m->last = inTime;
	*frameNum = (int)m->frame;
	*endFrame = c->frames - 1;
	return 1;
}

int getTriggerAniCount(int meshIndex) { entry_t *c = clipOf(meshIndex); return c ? c->ntrig : 0; }

int getTriggerFrame(int meshIndex, int triggerNum) {
	entry_t *c = clipOf(meshIndex);
	return ((c) && (triggerNum >= 0) && (triggerNum < c->ntrig)) ? c->trig[triggerNum] : -1;
}

float getTriggerFrameTime(int meshIndex, int triggerNum) {
	int frame = getTriggerFrame(meshIndex, triggerNum);
	return (frame < 0) ? -1 : frame / 30.0f;
}

/* ---- nodes and ragdoll ---- */

int getNodeIDX(int meshType, const char *nodeName) {
	if ((meshType < 0) || (meshType >= nmeshes)) { return -1; }
	entry_t *e = &archive[meshes[meshType]];
	for (int i = 0; i < e->nnodes; i++) {
		if (!strcmp(e->nodes[i], nodeName)) { return i; }
	}
	return -1;
}

void setNodeInfo(int meshIndex, int nodeNum, float *rot) { node_t *n = node(meshIndex, nodeNum); if (n) { memcpy(n->rot, rot, sizeof(n->rot)); } }
void setNodeInfoScale(int meshIndex, int nodeNum, float *scale) { node_t *n = node(meshIndex, nodeNum); if (n) { memcpy(n->scale, scale, sizeof(n->scale)); } }
void setNodeBasePos(int meshIndex, float *pos) { if (inst(meshIndex)) { memcpy(insts[meshIndex].basePos, pos, sizeof(float) * 3); } }
void getNodeBasePos(int meshIndex, float *pos) { if (inst(meshIndex)) { memcpy(pos, insts[meshIndex].basePos, sizeof(float) * 3); } }

void getNodeInfo(int meshIndex, int nodeNum, float *pos, float *rot) {
	node_t *n = node(meshIndex, nodeNum);
	if (!n) { return; }
	memcpy(pos, n->pos, sizeof(n->pos));
	memcpy(rot, n->rot, sizeof(n->rot));
}

void setCurrentNodes(int meshType, int meshIndex, int nodeNum, float *pos, float *rot) {
	node_t *n = node(meshIndex, nodeNum);
	if (!n) { return; }
	memcpy(n->pos, pos, sizeof(n->pos));
	memcpy(n->rot, rot, sizeof(n->rot));
}

void setRagDollNodes(int meshType, int meshIndex, int nodeNum, float *pos, float *rot) {
	node_t *n = node(meshIndex, nodeNum);
	if (!n) { return; }
	memcpy(n->ragPos, pos, sizeof(n->ragPos));
	memcpy(n->ragRot, rot, sizeof(n->ragRot));
	n->rag = 1;
}

/* The ragdoll pose becomes the nodes' pose */
void updateRagDollNodes(int meshType, int meshIndex, void *verts, void *norms) {
	for (int i = 0; i < 16; i++) {
		node_t *n = node(meshIndex, i);
		if ((!n) || (!n->rag)) { continue; }
		memcpy(n->pos, n->ragPos, sizeof(n->pos));
		memcpy(n->rot, n->ragRot, sizeof(n->rot));
	}
}

/* ---- save store: a plain text file, rewritten on each change ---- */

static krabbit_t krabbits[64];
static int nkrabbits = 0, currentID = 0;
static char saveFile[512], serial[256], gameSpawn[128], gameLevel[128];

static const char *word(const char *s) { return s[0] ? s : "-"; }
static void unword(char *s) { if (!strcmp(s, "-")) { s[0] = 0; } }

static void writeSave(void) {
	FILE *f = fopen(saveFile, "w");
	if (!f) { return; }
	fprintf(f, "current %d\nserial %s\ngame %s %s\n", currentID, word(serial), word(gameSpawn), word(gameLevel));
	for (int i = 0; i < nkrabbits; i++) {
		krabbit_t *k = &krabbits[i];
		fprintf(f, "krabbit %d %d %s %s %d", k->id, k->level, k->type, word(k->name), k->nsurf);
		for (int s = 0; s < k->nsurf; s++) { fprintf(f, " %d %g %g %g %g", k->surf[s], k->colour[s][0], k->colour[s][1], k->colour[s][2], k->colour[s][3]); }
		fprintf(f, " %d", k->nsize);
		for (int s = 0; s < k->nsize; s++) { fprintf(f, " %d %g %g %g", k->size[s], k->sizes[s][0], k->sizes[s][1], k->sizes[s][2]); }
		fprintf(f, "\n");
	}
	fclose(f);
}

void openSaveDB(const char *name) {
	char key[32];
	snprintf(saveFile, sizeof(saveFile), "%s", name);
	nkrabbits = currentID = 0;
	serial[0] = gameSpawn[0] = gameLevel[0] = 0;
	FILE *f = fopen(saveFile, "r");
	if (!f) { return; }
	while (fscanf(f, "%31s", key) == 1) {
		if (!strcmp(key, "current")) { fscanf(f, "%d", &currentID); }
		else if (!strcmp(key, "serial")) { fscanf(f, "%255s", serial); unword(serial); }
		else if (!strcmp(key, "game")) { fscanf(f, "%127s %127s", gameSpawn, gameLevel); unword(gameSpawn); unword(gameLevel); }
		else if ((!strcmp(key, "krabbit")) && (nkrabbits < 64)) {
			krabbit_t *k = &krabbits[nkrabbits++];
			memset(k, 0, sizeof(*k));
			fscanf(f, "%d %d %31s %63s %d", &k->id, &k->level, k->type, k->name, &k->nsurf);
			unword(k->name);
			if (k->nsurf > 16) { k->nsurf = 16; }
			for (int s = 0; s < k->nsurf; s++) { fscanf(f, "%d %f %f %f %f", &k->surf[s], &k->colour[s][0], &k->colour[s][1], &k->colour[s][2], &k->colour[s][3]); }
			fscanf(f, "%d", &k->nsize);
			if (k->nsize > 16) { k->nsize = 16; }
			for (int s = 0; s < k->nsize; s++) { fscanf(f, "%d %f %f %f", &k->size[s], &k->sizes[s][0], &k->sizes[s][1], &k->sizes[s][2]); }
		}
	}
	fclose(f);
}

/* The texture cache holds nothing here; its file is made */
void openCacheDB(const char *name) {
	FILE *f = fopen(name, "a");
	if (f) { fclose(f); }
}

static krabbit_t *findKrabbit(int id) {
	for (int i = 0; i < nkrabbits; i++) {
		if (krabbits[i].id == id) { return &krabbits[i]; }
	}
	return NULL;
}

int getMaxID(void) {
	int max = 0;
	for (int i = 0; i < nkrabbits; i++) {
		if (krabbits[i].id > max) { max = krabbits[i].id; }
	}
	return max;
}

static void removeAt(int i) { krabbits[i] = krabbits[--nkrabbits]; }

void deleteKrabbit(int id) {
	krabbit_t *k = findKrabbit(id);
	if (!k) { return; }
	removeAt(k - krabbits);
	writeSave();
}

/* Deletes the krabbits of that model type, any case */
void RemoveLockedKrabbit(const char *type) {
	for (int i = nkrabbits - 1; i >= 0; i--) {
		if (!strcasecmp(krabbits[i].type, type)) { removeAt(i); }
	}
	writeSave();
}

void saveKrabbit(int id, const char *type) {
	krabbit_t *k = findKrabbit(id);
	if ((!k) && (nkrabbits < 64)) {
		k = &krabbits[nkrabbits++];
		memset(k, 0, sizeof(*k));
		k->id = id;
		k->level = 1;
	}
	if (!k) { return; }
	snprintf(k->type, sizeof(k->type), "%s", type);
	writeSave();
}

void saveCurrentID(int id) { currentID = id; writeSave(); }
int getCurrentID(void) { return currentID; }

void getMType(int id, char *out) { krabbit_t *k = findKrabbit(id); strcpy(out, k ? k->type : ""); }

int getKrabbitName(int id, char *out) {
	krabbit_t *k = findKrabbit(id);
	if ((!k) || (!k->name[0])) { return 0; }
	strcpy(out, k->name);
	return 1;
}

int getMaxSurfaces(int id) { krabbit_t *k = findKrabbit(id); return k ? k->nsurf : 0; }
int getMaxSizes(int id) { krabbit_t *k = findKrabbit(id); return k ? k->nsize : 0; }

void getSurfaces(int id, int *surfaces, float *colours) {
	krabbit_t *k = findKrabbit(id);
	if (!k) { return; }
	memcpy(surfaces, k->surf, sizeof(int) * k->nsurf);
	memcpy(colours, k->colour, sizeof(float) * 4 * k->nsurf);
}

void getSizes(int id, int *surfaces, float *sizes) {
	krabbit_t *k = findKrabbit(id);
	if (!k) { return; }
	memcpy(surfaces, k->size, sizeof(int) * k->nsize);
	memcpy(sizes, k->sizes, sizeof(float) * 3 * k->nsize);
}

void saveCurrentGame(const char *spawn, const char *level) {
	snprintf(gameSpawn, sizeof(gameSpawn), "%s", spawn);
	snprintf(gameLevel, sizeof(gameLevel), "%s", level);
	writeSave();
}

int getSerial(char *out) { strcpy(out, serial); return (serial[0] != 0); }
void saveSerial(const char *s) { snprintf(serial, sizeof(serial), "%s", s); writeSave(); }

/* ---- licence: the KMF key only ever comes from the key server, which always refuses ---- */

int hasKMFKey(void) { return 0; }
int khttpHasRecievedKMFKey(void) { return 0; }

/* ---- XP records of the loaded krabbits ---- */

static struct { int id, level; } xps[8];
static int nxp = 0;

int initXP(int id, int meshType) {
	krabbit_t *k = findKrabbit(id);
	if (nxp >= 8) { return -1; }
	xps[nxp].id = id;
	xps[nxp].level = k ? k->level : 1;
	return nxp++;
}

void closeXP(void) { nxp = 0; }

static int level(int idx) { return ((idx >= 0) && (idx < nxp)) ? xps[idx].level : 1; }

float getFullHeal(int idx) { return 100.0f + 20.0f * (level(idx) - 1); }
float getFullStam(int idx) { return 50.0f + 10.0f * (level(idx) - 1); }
float getFullMana(int idx) { return 20.0f + 5.0f * (level(idx) - 1); }

/* Writes the record's level back to its krabbit */
void setXP(int idx) {
	krabbit_t *k = ((idx >= 0) && (idx < nxp)) ? findKrabbit(xps[idx].id) : NULL;
	if (!k) { return; }
	k->level = xps[idx].level;
	writeSave();
}
