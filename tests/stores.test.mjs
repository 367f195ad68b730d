// The client and transaction stores, driven through Await chains in the admin page.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync } from 'node:fs';
import { join } from 'node:path';
import { openAdmin } from './helpers/host.mjs';

let host, page, close, stores = 0;
const blob = (f) => JSON.parse(readFileSync(join(host.dataDir, 'db', f), 'utf8'));
before(async () => {
  ({ host, page, close } = await openAdmin());
  await page.waitForSelector('#TelteTixTabs');
  page.on('request', (r) => { if (/FileBlob\.php$/.test(r.url()) && decodeURIComponent(r.postData()).includes('"op":"store"')) stores++; });
  // run(fn): resolves 'done', 'Ajax Load Error' or 'stopped' (aborted)
  await page.evaluate(() => {
    window.run = (fn) => new Promise((res) => new Awaiter.Await().HandleDl('Ajax Load Error', () => res('Ajax Load Error'))
      .AddAw(fn).AddDx(() => res('done')).Always(() => res('stopped')).Commit());
    window.idle = async () => { while (jQuery.active) await new Promise((r) => setTimeout(r, 20)); };
  });
});
after(() => close?.());

test('BelriniaClients: load, edits, clone write-through, saved only when changed, kept after a reload', async () => {
  const r0 = await page.evaluate(async () => {
    const c = window.clients = new TelteTix.BelriniaClients();
    const o = { load: await run((a) => c.LoadAw(a)), keys: Object.keys(c.Clients) };
    o.groupOf = c.Clients['ann.lee@example.com'].groups.GroupOf('Test').member;
    return o;
  });
  assert.deepEqual([r0.load, r0.groupOf, stores], ['done', true, 0]);
  assert.deepEqual(r0.keys, ['ann.lee@example.com', 'bob.stone@example.com', 'cara.diaz@example.com', 'dan.wu@example.com']);
  assert.deepEqual([await page.evaluate(() => run((a) => clients.SaveIfModAw(a))), stores], ['done', 0]);
  const r = await page.evaluate(async () => {
    const c = clients, o = {};
    c.UpdateItem('Eve@X.com', '');
    c.SetClientName('eve@x.com', 'Eve Mary Adams');
    c.SetClientName('dan.wu@example.com', 'Danny');
    const [eve, dan] = [c.Clients['eve@x.com'], c.Clients['dan.wu@example.com']];
    o.names = [eve.first_name, eve.last_name, dan.first_name, dan.last_name];
    o.toggled = c.ToggleClientBool('bob.stone@example.com', 'groups.Test.member');
    await idle(); // its own save
    const g = c.GuestFilteredTo({ 'bob.stone@example.com': 'Bob Stone', 'zed@z.net': 'Zed Zee' });
    g.SetClientField('bob.stone@example.com', 'mobile_phone', ' 555-0199 ');
    o.clone = [Object.keys(g.Clients), c.Clients['bob.stone@example.com'].mobile_phone, c.Clients['zed@z.net'].last_name];
    o.cloneSave = await run((a) => g.SaveIfModAw(a));
    return o;
  });
  assert.deepEqual([r.names, r.toggled], [['Eve', 'Adams', null, 'Danny'], true]);
  assert.deepEqual(r.clone, [['bob.stone@example.com', 'zed@z.net'], '555-0199', 'Zee']);
  const saved = blob('clients/@ByEmail.json'), bob = saved['bob.stone@example.com'];
  assert.deepEqual(Object.keys(saved), ['ann.lee@example.com', 'bob.stone@example.com', 'cara.diaz@example.com', 'dan.wu@example.com', 'eve@x.com', 'zed@z.net']);
  assert.deepEqual([bob.mobile_phone, bob.groups.Test.member], ['555-0199', true]);
  assert.equal(stores, 2);
  const again = await page.evaluate(async () => [await run((a) => clients.SaveIfModAw(a)), await (async () => {
    const c = new TelteTix.BelriniaClients();
    await run((a) => c.LoadAw(a));
    c.Clients['cara.diaz@example.com'].groups.ArtPlayLove.member = true;
    return [c.EmailList.length, c.Clients['zed@z.net'].groups.GroupOf('Spare').member, c.Clients['eve@x.com'].last_name,
      c.GroupList('ArtPlayLove').map((x) => x.email)];
  })()]);
  assert.deepEqual(again, ['done', [6, false, 'Adams', ['cara.diaz@example.com']]]);
  assert.equal(stores, 2);
});

test('BelriniaTransact: AddAw stores; ByEmail, ByGroup and ByAll oldest first, also after a reload', async () => {
  const r = await page.evaluate(async () => {
    const t = new TelteTix.BelriniaTransact();
    const dates = (l) => l.map((x) => x.date);
    const o = { add: [await run((a) => t.AddAw(a, 'ann.lee@example.com', 'crdt', 'ypl', 'tnx', -5, 1300000000000)),
      await run((a) => t.AddAw(a, 'cara.diaz@example.com', 'pmt', 'kpl', 'tnx', 12.5, 1400000000000))] };
    o.email = dates(t.ByEmail('ann.lee@example.com'));
    o.group = dates(t.ByGroup('kpl'));
    const u = new TelteTix.BelriniaTransact();
    o.reload = await run((a) => u.LoadAw(a));
    o.all = dates(u.ByAll());
    return o;
  });
  assert.deepEqual(r.add, ['done', 'done']);
  assert.deepEqual(r.email, [1300000000000, 1362157200000]);
  assert.deepEqual(r.group, [1368799200000, 1400000000000]);
  assert.deepEqual([r.reload, r.all], ['done', [1300000000000, 1362157200000, 1368799200000, 1400000000000]]);
  const cara = blob('finances/transact.json').find((x) => x.email === 'cara.diaz@example.com');
  assert.deepEqual([cara.amount, cara.type, cara.category, cara.item], [12.5, 'pmt', 'kpl', 'tnx']);
});

test('a missing blob takes the "Ajax Load Error" path: clients rethrow it, transactions stop quietly', async () => {
  const r = await page.evaluate(async () => {
    const c = new TelteTix.BelriniaClients();
    c.RowKey = 'missing';
    const o = { first: await run((a) => c.LoadAw(a)), second: await run((a) => c.LoadAw(a)) };
    c.RowKey = '@ByEmail';
    o.then = [await run((a) => c.LoadAw(a)), Object.keys(c.Clients).length];
    class Gone extends TelteTix.BelriniaTransact { get RowKey() { return 'missing'; } }
    const t = new Gone();
    o.tx = [await run((a) => t.LoadAw(a)), t.Loaded];
    return o;
  });
  assert.deepEqual(r, { first: 'Ajax Load Error', second: 'Ajax Load Error', then: ['done', 6], tx: ['stopped', false] });
});
